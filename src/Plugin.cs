/*
 * Resolves ItemRoulette, binds the config, then runs each patch and registration in turn through
 * ApplyPatch, so an exception in one is logged and the rest still run. Update drives
 * PauseWhileOpenPatch every frame and the artifact gate four times a second. OnDestroy releases
 * both, then removes every Harmony patch made under this plugin's id.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using ItemRoulettePatcher.Patches;
using UnityEngine;

namespace ItemRoulettePatcher
{
    /// <summary>
    /// Fixes for ItemRoulette 1.4.4 and an optional "Artifact of the Roulette" that gates the
    /// whole mod per run. Every patch is applied on its own and logged-and-skipped when it
    /// fails, so a single broken fix can never take the rest down.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(ItemRouletteBridge.PluginGuid)]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Gorakh.ItemQualities", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.itemroulettepatcher.fixes";
        public const string Name = "ItemRoulettePatcher";
        public const string Version = "1.0.0";

        /// <summary>
        /// Assigned first in Awake; the other classes log through it, so none of them may run
        /// before Awake.
        /// </summary>
        internal static ManualLogSource Log;

        private Harmony _harmony;
        private float _nextGateCheck;

        private void Awake()
        {
            Log = Logger;
            if (!ItemRouletteBridge.Init())
            {
                Log.LogError("ItemRoulette is not loaded; the patcher has nothing to patch and will stay idle.");
                // Disabling the component also stops Update, so the gate and pause logic never
                // run.
                enabled = false;
                return;
            }

            // Bound before any patch, since patched methods and the options page read these
            // entries.
            PluginConfig.Bind(Config);

            _harmony = new Harmony(Guid);
            ApplyPatch("Quality equipment drop", () => QualityEquipmentPatch.Apply(_harmony));
            ApplyPatch("Substandard Duplicator", () => DuplicatorPatch.Apply(_harmony));
            ApplyPatch("Life Bet extra lives", () => LifeBetPatch.Apply(_harmony));
            ApplyPatch("Russian text fallback", () => RussianTextPatch.Apply(_harmony));
            ApplyPatch("Roulette artifact", RouletteArtifact.Register);
            ApplyPatch("Artifact gate", RouletteGate.Init);
            // RiskOfOptionsSetup is reached only when that plugin is loaded, so its types are
            // never resolved otherwise.
            if (Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))
            {
                ApplyPatch("Risk of Options entries", RiskOfOptionsSetup.Setup);
            }

            Log.LogInfo($"{Name} {Version} loaded (patching ItemRoulette {ItemRouletteBridge.TestedVersion}).");
        }

        private void Update()
        {
            PauseWhileOpenPatch.Tick();
            if (Time.unscaledTime < _nextGateCheck)
            {
                return;
            }

            // Throttles the gate to once per 0.25 s of unscaled time, so checks go on while the
            // game is paused.
            _nextGateCheck = Time.unscaledTime + 0.25f;
            RouletteGate.Tick();
        }

        private void OnDestroy()
        {
            PauseWhileOpenPatch.Release();
            RouletteGate.Release();
            _harmony?.UnpatchSelf();
        }

        private static void ApplyPatch(string label, Action apply)
        {
            try
            {
                apply();
            }
            catch (Exception ex)
            {
                Log.LogError($"Patch '{label}' failed and was skipped: {ex}");
            }
        }
    }
}
