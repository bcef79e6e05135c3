using System;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace ItemRoulettePatcher.Patches
{
    /// <summary>
    /// ItemRoulette fix for the ItemQualities mod: ItemRoulette looks equipment up through its
    /// EquipmentDef, whose index a Quality equipment shares with its vanilla base. So equipment
    /// replaced by a roulette win dropped as the vanilla version, and the Void-decision banner
    /// never closed for a Quality equipment. Both now go by the equipment's own index.
    /// </summary>
    internal static class QualityEquipmentPatch
    {
        /// <summary>
        /// Equipment being replaced on this thread, or null. It is set only inside ItemRoulette's
        /// equipment grant and restored by its finalizer, even when the grant throws.
        /// </summary>
        [ThreadStatic]
        private static EquipmentIndex? _replaced;

        public static void Apply(Harmony harmony)
        {
            if (!Chainloader.PluginInfos.ContainsKey("Gorakh.ItemQualities"))
            {
                Plugin.Log.LogInfo("ItemQualities is not loaded, so there is no Quality equipment to fix; Quality patch not applied.");
                return;
            }

            MethodBase grant = ItemRouletteBridge.FindMethod("ItemRoulette.Core.ServerSpinService", "GiveEquipmentServer");
            MethodInfo createDroplet = AccessTools.Method(typeof(PickupDropletController), nameof(PickupDropletController.CreatePickupDroplet),
                new[] { typeof(PickupIndex), typeof(Vector3), typeof(Vector3) });
            if (grant != null && createDroplet != null)
            {
                harmony.Patch(grant,
                    prefix: new HarmonyMethod(typeof(QualityEquipmentPatch), nameof(EnterGrant)),
                    finalizer: new HarmonyMethod(typeof(QualityEquipmentPatch), nameof(ExitGrant)));
                harmony.Patch(createDroplet,
                    prefix: new HarmonyMethod(typeof(QualityEquipmentPatch), nameof(OnCreatePickupDroplet)));
            }

            MethodBase delivered = ItemRouletteBridge.FindMethod("ItemRoulette.UI.VoidDecisionBanner", "IsDelivered");
            if (delivered != null)
            {
                harmony.Patch(delivered, postfix: new HarmonyMethod(typeof(QualityEquipmentPatch), nameof(OnIsDelivered)));
            }
        }

        /// <summary>
        /// The parameter names master and equipmentIndex must match the targets', since Harmony
        /// binds injected arguments by name. The option is read on each grant.
        /// </summary>
        private static void EnterGrant(CharacterMaster master, out EquipmentIndex? __state)
        {
            __state = _replaced;
            _replaced = PluginConfig.PreserveQualityEquipment.Value && master
                ? master.inventory.currentEquipmentIndex
                : (EquipmentIndex?)null;
        }

        private static void ExitGrant(EquipmentIndex? __state)
        {
            _replaced = __state;
        }

        private static void OnCreatePickupDroplet(ref PickupIndex pickupIndex)
        {
            EquipmentIndex? replaced = _replaced;
            // Only the drop of the replaced equipment's vanilla version is swapped for the
            // equipment itself; for a plain equipment the two are the same.
            if (replaced != null && replaced != EquipmentIndex.None &&
                pickupIndex == PickupCatalog.FindPickupIndex(EquipmentCatalog.GetEquipmentDef(replaced.Value).equipmentIndex))
            {
                pickupIndex = PickupCatalog.FindPickupIndex(replaced.Value);
            }
        }

        private static void OnIsDelivered(CharacterMaster master, EquipmentIndex equipmentIndex, ref bool __result)
        {
            if (!__result && PluginConfig.PreserveQualityEquipment.Value && master)
            {
                __result = master.inventory.currentEquipmentIndex == equipmentIndex;
            }
        }
    }
}
