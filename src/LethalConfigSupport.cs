/*
 * Registers the plugin's settings with LethalConfig's in-game menu: a description, then each
 * config entry added by hand as a checkbox, enum dropdown or float slider through three small
 * helpers.
 */
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace LethalUI
{
    internal static class LethalConfigSupport
    {
        internal static void Register()
        {
            LethalConfigManager.SetModDescription("Context-dependent HUD: parts appear only when they matter.");
            // Auto-generation is switched off, so the menu shows only the items added below.
            LethalConfigManager.SkipAutoGen();

            AddBool(Plugin.Enabled);
            AddSlider(Plugin.HiddenAlpha, 0f, 1f);
            AddSlider(Plugin.FadeDuration, 0f, 3f);
            // These slider ranges match the clamps HudHelper applies in ApplyScale: 0.3 to 2 for
            // scale and 0 to 2 for gap.
            AddSlider(Plugin.HudScale, 0.3f, 2f);
            AddSlider(Plugin.EdgeGap, 0f, 2f);

            AddMode(Plugin.HotbarMode);
            AddSlider(Plugin.HotbarShowSeconds, 0f, 15f);
            // No seconds slider here: the utility group copies the hotbar's last activity and uses
            // HotbarShowSeconds.
            AddMode(Plugin.UtilityMode);

            AddMode(Plugin.HealthMode);
            AddSlider(Plugin.HealthShowSeconds, 0f, 15f);
            AddBool(Plugin.HealthShowOnHeal);
            AddBool(Plugin.HealthAlwaysWhenCritical);
            // The lowest alpha the health card keeps while stamina is shown.
            AddSlider(Plugin.HealthAlphaWithStamina, 0f, 1f);

            AddMode(Plugin.StaminaMode);
            AddSlider(Plugin.StaminaShowSecondsAfterSprint, 0f, 15f);
            AddBool(Plugin.StaminaShowWhileExhausted);

            AddMode(Plugin.BatteryMode);
            AddSlider(Plugin.BatteryShowSeconds, 0f, 15f);

            AddMode(Plugin.TooltipsMode);
            AddSlider(Plugin.TooltipsShowSeconds, 0f, 15f);

            Plugin.logger.LogInfo("LethalConfig menu registered.");
        }

        /// <summary>
        /// HudHelper reads each value through .Value every frame, so none of these items needs a
        /// restart.
        /// </summary>
        private static void AddBool(ConfigEntry<bool> entry)
        {
            LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(entry, requiresRestart: false));
        }

        private static void AddMode(ConfigEntry<Enums.HudMode> entry)
        {
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<Enums.HudMode>(entry, requiresRestart: false));
        }

        private static void AddSlider(ConfigEntry<float> entry, float min, float max)
        {
            LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(entry, new FloatSliderOptions
            {
                Min = min,
                Max = max,
                RequiresRestart = false
            }));
        }
    }
}
