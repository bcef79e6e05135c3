// Stand-in for the ItemQualities mod: Quality tiers of equipment.
using BepInEx;
using RoR2;

namespace ItemQualities
{
    [BepInPlugin("Gorakh.ItemQualities", "ItemQualities", "1.0.0")]
    public class ItemQualitiesPlugin : BaseUnityPlugin
    {
    }

    public static class QualityCatalog
    {
        /// <summary>Each tier is an equipment index of its own that keeps its base's EquipmentDef.</summary>
        public static EquipmentIndex AddQualityTier(EquipmentIndex baseEquipment) =>
            EquipmentCatalog.Register(EquipmentCatalog.GetEquipmentDef(baseEquipment));
    }
}
