// Stand-in for the Risk of Options mod: it records the descriptions and options that mods register.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace RiskOfOptions
{
    [BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.0")]
    public class RiskOfOptionsPlugin : BaseUnityPlugin
    {
    }

    public static class ModSettingsManager
    {
        public static readonly Dictionary<string, string> Descriptions = new Dictionary<string, string>();
        public static readonly List<Options.BaseOption> Options = new List<Options.BaseOption>();

        public static void SetModDescription(string description, string modGuid, string modName) => Descriptions[modGuid] = description;

        /// <summary>
        /// Only records the option, ignoring modGuid and modName; the real mod shows it in its
        /// settings menu.
        /// </summary>
        public static void AddOption(Options.BaseOption option, string modGuid, string modName) => Options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry) => ConfigEntry = configEntry;

        public ConfigEntry<bool> ConfigEntry { get; }
    }
}
