/*
 * When the option is on, swaps ItemRoulette's kill for a lost Life Bet with an ordinary suicide. A
 * prefix and finalizer around ExecutePendingCasinoAward store the losing master in a per-thread
 * field for the length of that call, then restore the earlier value. A prefix on
 * CharacterMaster.TrueKill skips the original for that master only and kills the living body
 * through its HealthComponent instead.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace ItemRoulettePatcher.Patches
{
    /// <summary>
    /// ItemRoulette's lost Life Bet ends in CharacterMaster.TrueKill, which skips extra
    /// lives. With PluginConfig.LifeBetRespectsExtraLives (off by default) that kill is
    /// replaced by an ordinary suicide of the body, so extra lives revive the character
    /// as usual.
    /// </summary>
    internal static class LifeBetPatch
    {
        [ThreadStatic]
        private static CharacterMaster _lostLifeBetMaster;

        private static FieldInfo _isLifeBet;
        private static FieldInfo _lifeSurvived;

        public static void Apply(Harmony harmony)
        {
            MethodBase executeAward = ItemRouletteBridge.FindMethod("ItemRoulette.Core.CasinoServerService", "ExecutePendingCasinoAward");
            Type awardType = ItemRouletteBridge.FindType("ItemRoulette.Core.PendingCasinoAward");
            if (executeAward == null || awardType == null)
            {
                return;
            }

            _isLifeBet = AccessTools.Field(awardType, "isLifeBet");
            _lifeSurvived = AccessTools.Field(awardType, "lifeSurvived");
            if (_isLifeBet == null || _lifeSurvived == null)
            {
                Plugin.Log.LogWarning("PendingCasinoAward.isLifeBet/lifeSurvived not found; Life Bet patch disabled.");
                return;
            }

            MethodInfo trueKill = AccessTools.Method(typeof(CharacterMaster), nameof(CharacterMaster.TrueKill),
                new[] { typeof(GameObject), typeof(GameObject), typeof(DamageTypeCombo) });
            if (trueKill == null)
            {
                Plugin.Log.LogWarning("CharacterMaster.TrueKill(GameObject, GameObject, DamageTypeCombo) not found; Life Bet patch disabled.");
                return;
            }

            // The finalizer restores the field even when the award throws, so a later TrueKill of
            // the same master outside an award is never redirected.
            harmony.Patch(executeAward,
                prefix: new HarmonyMethod(typeof(LifeBetPatch), nameof(EnterAward)),
                finalizer: new HarmonyMethod(typeof(LifeBetPatch), nameof(ExitAward)));
            harmony.Patch(trueKill,
                prefix: new HarmonyMethod(typeof(LifeBetPatch), nameof(OnTrueKill)));
        }

        /// <summary>
        /// master and award are bound by parameter name. Example: isLifeBet true with lifeSurvived
        /// false marks the master; a won Life Bet or any other award leaves the field null, so
        /// TrueKill runs unchanged.
        /// </summary>
        private static void EnterAward(CharacterMaster master, object award, out CharacterMaster __state)
        {
            __state = _lostLifeBetMaster;
            _lostLifeBetMaster = null;
            if (!PluginConfig.LifeBetRespectsExtraLives.Value || !master || award == null)
            {
                return;
            }

            if ((bool)_isLifeBet.GetValue(award) && !(bool)_lifeSurvived.GetValue(award))
            {
                _lostLifeBetMaster = master;
            }
        }

        private static void ExitAward(CharacterMaster __state)
        {
            _lostLifeBetMaster = __state;
        }

        /// <summary>
        /// Harmony binds these arguments by name. Returning false skips the original TrueKill
        /// entirely.
        /// </summary>
        private static bool OnTrueKill(CharacterMaster __instance, GameObject killerOverride,
            GameObject inflictorOverride, DamageTypeCombo damageTypeOverride)
        {
            if (!_lostLifeBetMaster || __instance != _lostLifeBetMaster)
            {
                return true;
            }

            CharacterBody body = __instance.GetBody();
            // If the body is missing or already dead, the master is not killed at all, since the
            // original was skipped.
            if (body && body.healthComponent && body.healthComponent.alive)
            {
                // An ordinary death, so the game's usual extra-life handling runs.
                body.healthComponent.Suicide(killerOverride, inflictorOverride, damageTypeOverride);
            }

            return false;
        }
    }
}
