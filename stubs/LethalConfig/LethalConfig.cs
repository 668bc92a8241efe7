// Stand-in for the LethalConfig menu mod (LethalConfig.dll), which no registry serves: it records the
// description and the items that a mod puts into its menu page; the start shows them and changes values
// through them, as a player does in the in-game menu.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace LethalConfig
{
    [BepInPlugin("ainavt.lc.lethalconfig", "LethalConfig", "1.0.0")]
    public class LethalConfigPlugin : BaseUnityPlugin { }

    public static class LethalConfigManager
    {
        public static string ModDescription { get; private set; }
        public static List<BaseConfigItem> Items { get; } = new List<BaseConfigItem>();

        public static void SetModDescription(string description) => ModDescription = description;

        // This stand-in never generates items from a config file, so there is nothing to turn off.
        public static void SkipAutoGen() { }

        public static void AddConfigItem(BaseConfigItem item) => Items.Add(item);
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem
    {
        // Every change applies at once here, so whether one needs a restart is not kept.
        protected BaseConfigItem(ConfigEntryBase entry) => Entry = entry;

        public ConfigEntryBase Entry { get; }

        // the control the menu shows, with its choices or range
        public abstract string Control { get; }

        // what the player enters in the control
        public virtual void Set(string value) => Entry.SetSerializedValue(value);
    }

    public class BoolCheckBoxConfigItem : BaseConfigItem
    {
        public BoolCheckBoxConfigItem(ConfigEntry<bool> entry, bool requiresRestart) : base(entry) { }

        public override string Control => "checkbox";
    }

    public class EnumDropDownConfigItem<T> : BaseConfigItem where T : Enum
    {
        public EnumDropDownConfigItem(ConfigEntry<T> entry, bool requiresRestart) : base(entry) { }

        public override string Control => "dropdown " + string.Join("|", Enum.GetNames(typeof(T)));
    }

    public class FloatSliderConfigItem : BaseConfigItem
    {
        private readonly FloatSliderOptions options;

        public FloatSliderConfigItem(ConfigEntry<float> entry, FloatSliderOptions options) : base(entry)
            => this.options = options;

        public override string Control => FormattableString.Invariant($"slider {options.Min}..{options.Max}");

        // a slider cannot leave its range
        public override void Set(string value)
            => Entry.BoxedValue = Math.Clamp(float.Parse(value, CultureInfo.InvariantCulture), options.Min, options.Max);
    }
}

namespace LethalConfig.ConfigItems.Options
{
    public class FloatSliderOptions
    {
        public float Min { get; set; }
        public float Max { get; set; }
        public bool RequiresRestart { get; set; }
    }
}
