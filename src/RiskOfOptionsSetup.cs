/*
 * Registers a description and one checkbox per listed config entry on the Risk of Options settings
 * page, under this plugin's id and name.
 */
using System.Runtime.CompilerServices;

namespace ItemRoulettePatcher
{
    /// <summary>
    /// Kept in its own class and only jitted when reached: it references Risk of Options types directly.
    /// </summary>
    internal static class RiskOfOptionsSetup
    {
        /// <summary>
        /// NoInlining keeps this body, and the Risk of Options types it names, out of the caller's
        /// jitted code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Setup()
        {
            RiskOfOptions.ModSettingsManager.SetModDescription(
                "Fixes and an on/off artifact for the ItemRoulette mod.",
                Plugin.Guid,
                Plugin.Name);
            // Each CheckBoxOption edits the ConfigEntry it wraps.
            Add(PluginConfig.RequireArtifact);
            Add(PluginConfig.PreserveQualityEquipment);
            Add(PluginConfig.DuplicatorOnRouletteItems);
            Add(PluginConfig.LifeBetRespectsExtraLives);
            Add(PluginConfig.PauseWhileOpen);
            Add(PluginConfig.TranslateRussianFallbackText);
        }

        private static void Add(BepInEx.Configuration.ConfigEntry<bool> entry)
        {
            RiskOfOptions.ModSettingsManager.AddOption(
                new RiskOfOptions.Options.CheckBoxOption(entry),
                Plugin.Guid,
                Plugin.Name);
        }
    }
}
