using System;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace ItemRoulettePatcher.Patches
{
    /// <summary>
    /// ItemRoulette 1.4.4 shows a 'PauseGameWhileOpen' option but never reads it. With
    /// PluginConfig.PauseWhileOpen and that option on, single-player is paused while the roulette
    /// reel, casino or admin menu is open. Plugin.Update ticks it every frame.
    /// </summary>
    internal static class PauseWhileOpenPatch
    {
        private static readonly string[] MenuFlags = { "ReelOpen", "CasinoOpen", "AdminMenuOpen" };

        private static bool? _supported; // null until the first Tick looks ItemRoulette's members up
        private static ConfigEntry<bool> _pauseGameWhileOpen;
        private static FieldInfo[] _menuOpen;
        private static bool _paused;
        private static float _timeScaleBefore;

        public static void Tick()
        {
            _supported = _supported ?? Resolve();
            if (_supported == false)
            {
                return;
            }

            // Multiplayer is never paused; either option turned off, or every menu closed,
            // releases the pause.
            if (PluginConfig.PauseWhileOpen.Value && _pauseGameWhileOpen.Value && RoR2Application.isInSinglePlayer &&
                Array.Exists(_menuOpen, field => (bool)field.GetValue(null)))
            {
                if (!_paused)
                {
                    _timeScaleBefore = Time.timeScale;
                    Time.timeScale = 0f;
                    _paused = true;
                }
            }
            else
            {
                Release();
            }
        }

        /// <summary>
        /// Brings back the time scale found when pausing; only a pause made here is undone.
        /// </summary>
        public static void Release()
        {
            if (_paused)
            {
                Time.timeScale = _timeScaleBefore;
                _paused = false;
            }
        }

        /// <summary>False (logged once) when ItemRoulette's option or a menu flag is missing.</summary>
        private static bool Resolve()
        {
            Type config = ItemRouletteBridge.FindType("ItemRoulette.Core.ItemRouletteConfig");
            Type hud = ItemRouletteBridge.FindType("ItemRoulette.UI.RouletteHud");
            _pauseGameWhileOpen = config == null ? null : AccessTools.Field(config, "PauseGameWhileOpen")?.GetValue(null) as ConfigEntry<bool>;
            _menuOpen = hud == null ? null : Array.ConvertAll(MenuFlags, name => AccessTools.Field(hud, name));
            if (_pauseGameWhileOpen == null || _menuOpen == null || Array.IndexOf(_menuOpen, null) >= 0)
            {
                Plugin.Log.LogError("Could not find ItemRoulette's PauseGameWhileOpen option or its menus; it will not pause the game.");
                return false;
            }

            return true;
        }
    }
}
