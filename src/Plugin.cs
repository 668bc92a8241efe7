/*
 * Loads the mod as a BepInEx plug-in whose Awake binds every HUD setting to the plug-in's config
 * file, applies all Harmony patches in this assembly and, only when the LethalConfig plug-in is
 * loaded, adds the settings to its menu. The settings are held in public static ConfigEntry fields
 * that the patched code and the menu share, so a change made in the menu or the file is seen on
 * the next read of Value. The order in Awake matters: the entries are bound before PatchAll and
 * before the menu is registered, so they are set before any patched method can run or the menu can
 * list them.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace LethalUI
{
    [BepInPlugin(GUID, NAME, VERSION)]
    // soft: the settings go into the LethalConfig menu when it is installed, the mod works without it
    [BepInDependency(LethalConfigGUID, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// GUID also names the Harmony instance and the config file (GUID plus .cfg), so changing
        /// it leaves the saved settings behind in the old file.
        /// </summary>
        public const string GUID = "LethalUI";
        public const string NAME = "LethalUI";
        public const string VERSION = "1.0.0";
        /// <summary>
        /// Must equal the GUID the LethalConfig plug-in declares, or the lookup at the end of Awake
        /// fails and the menu is never registered.
        /// </summary>
        private const string LethalConfigGUID = "ainavt.lc.lethalconfig";

        /// <summary>
        /// Assigned first thing in Awake; anything logging through it before Awake runs would find
        /// null.
        /// </summary>
        internal static ManualLogSource logger;

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> HiddenAlpha;
        public static ConfigEntry<float> FadeDuration;
        public static ConfigEntry<float> HudScale;
        public static ConfigEntry<float> EdgeGap;

        /// <summary>
        /// The Enums.HudMode values the tests use are Contextual, AlwaysVisible and Hidden.
        /// </summary>
        public static ConfigEntry<Enums.HudMode> HotbarMode;
        public static ConfigEntry<float> HotbarShowSeconds;
        public static ConfigEntry<Enums.HudMode> UtilityMode;

        public static ConfigEntry<Enums.HudMode> HealthMode;
        public static ConfigEntry<float> HealthShowSeconds;
        public static ConfigEntry<bool> HealthShowOnHeal;
        public static ConfigEntry<bool> HealthAlwaysWhenCritical;
        public static ConfigEntry<float> HealthAlphaWithStamina;

        public static ConfigEntry<Enums.HudMode> StaminaMode;
        public static ConfigEntry<float> StaminaShowSecondsAfterSprint;
        public static ConfigEntry<bool> StaminaShowWhileExhausted;

        public static ConfigEntry<Enums.HudMode> BatteryMode;
        public static ConfigEntry<float> BatteryShowSeconds;

        public static ConfigEntry<Enums.HudMode> TooltipsMode;
        public static ConfigEntry<float> TooltipsShowSeconds;

        private void Awake()
        {
            logger = Logger;

            // A value saved under the same section and key wins over the default given here, so
            // renaming either one loses what the user saved.
            Enabled = Config.Bind("General", "Enabled", true, "Off gives the whole HUD back to the game.");
            // No acceptable-value range is passed, so the file may hold values outside the ranges
            // named in the descriptions; the tests show a saved 1.5 acting as 1.
            HiddenAlpha = Config.Bind("General", "HiddenAlpha", 0f, "Alpha of a part while it is not needed (0 to 1).");
            FadeDuration = Config.Bind("General", "FadeDuration", 0.5f, "Seconds a full fade takes; 0 switches at once.");
            HudScale = Config.Bind("Layout", "HudScale", 1f, "Size of the HUD (0.3 to 2; 1 is the stock size).");
            EdgeGap = Config.Bind("Layout", "EdgeGap", 1f, "Distance of the HUD from the screen edges (0 to 2; 1 is the stock distance).");

            HotbarMode = Config.Bind("Hotbar", "HotbarMode", Enums.HudMode.Contextual, "When the hotbar shows.");
            HotbarShowSeconds = Config.Bind("Hotbar", "HotbarShowSeconds", 3f, "Seconds the hotbar stays after the slot changes or an item appears or goes.");
            UtilityMode = Config.Bind("Hotbar", "UtilityMode", Enums.HudMode.Contextual, "When the utility slot and the weight show; they follow the hotbar.");

            HealthMode = Config.Bind("Health", "HealthMode", Enums.HudMode.Contextual, "When the health card shows.");
            HealthShowSeconds = Config.Bind("Health", "HealthShowSeconds", 3f, "Seconds the health card stays after damage.");
            HealthShowOnHeal = Config.Bind("Health", "HealthShowOnHeal", true, "Healing shows the health card too.");
            HealthAlwaysWhenCritical = Config.Bind("Health", "HealthAlwaysWhenCritical", true, "The health card stays while critically injured.");
            HealthAlphaWithStamina = Config.Bind("Health", "HealthAlphaWithStamina", 1f, "Alpha of the health card while the stamina bar shows (0 to 1).");

            StaminaMode = Config.Bind("Stamina", "StaminaMode", Enums.HudMode.Contextual, "When the stamina bar shows.");
            StaminaShowSecondsAfterSprint = Config.Bind("Stamina", "StaminaShowSecondsAfterSprint", 2f, "Seconds the stamina bar stays after sprinting.");
            StaminaShowWhileExhausted = Config.Bind("Stamina", "StaminaShowWhileExhausted", true, "The stamina bar stays while exhausted.");

            BatteryMode = Config.Bind("Battery", "BatteryMode", Enums.HudMode.Contextual, "When the battery charge shows.");
            BatteryShowSeconds = Config.Bind("Battery", "BatteryShowSeconds", 3f, "Seconds the charge stays after switching to a battery item, using it or a change of charge.");

            TooltipsMode = Config.Bind("Tooltips", "TooltipsMode", Enums.HudMode.Contextual, "When the control tips show.");
            TooltipsShowSeconds = Config.Bind("Tooltips", "TooltipsShowSeconds", 5f, "Seconds the control tips stay after they change.");

            // PatchAll applies every Harmony patch class in this assembly, under the Harmony ID
            // GUID.
            new Harmony(GUID).PatchAll(Assembly.GetExecutingAssembly());
            if (Chainloader.PluginInfos.ContainsKey(LethalConfigGUID)) LethalConfigSupport.Register();
            logger.LogInfo($"{NAME} {VERSION} loaded.");
        }
    }
}
