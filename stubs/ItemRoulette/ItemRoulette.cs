// Stand-in for the ItemRoulette mod, version 1.4.4, with the faults that ItemRoulettePatcher
// fixes. The patcher reaches it only by reflection, under these names.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using ItemRoulette.Core;
using R2API;
using RoR2;

namespace ItemRoulette
{
    [BepInPlugin("com.user.itemroulette", "ItemRoulette", "1.4.4")]
    public class ItemRoulettePlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            ItemRouletteConfig.Language = Config.Bind("General", "Language", "Auto", "Auto, English or Russian.");
            // Shown in the settings, but 1.4.4 never reads it.
            ItemRouletteConfig.PauseGameWhileOpen = Config.Bind("General", "PauseGameWhileOpen", true, "Pause while a menu is open.");
            // Russian whatever the Language setting.
            LanguageAPI.Add("ITEM_LOWERPRICEDCHESTS_DESC", "Во время распродажи все сундуки на этапе стоят 0 золота.");
            foreach (Core.Modules.Module module in Core.Modules.ModuleManager.Modules)
            {
                module.Initialize();
            }
        }
    }
}

namespace ItemRoulette.Core
{
    public static class ItemRouletteConfig
    {
        public static ConfigEntry<string> Language;
        public static ConfigEntry<bool> PauseGameWhileOpen;
    }

    public static class Localization
    {
        /// <summary>Auto follows the game's language.</summary>
        public static bool IsRussian => ItemRouletteConfig.Language.Value == "Russian" ||
                                        (ItemRouletteConfig.Language.Value == "Auto" && RoR2.Language.currentLanguageName.StartsWith("ru"));
    }

    public class RouletteItemEntry
    {
        public PickupDef PickupDef { get; set; }
    }

    public class PlayerRouletteState
    {
        public RouletteItemEntry PendingAward;

        /// <summary>The Void item on offer; its banner shows while this is set.</summary>
        public RouletteItemEntry PendingVoid;
    }

    public class PendingCasinoAward
    {
        public bool isLifeBet;
        public bool lifeSurvived;
    }

    public static class ServerSpinService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GrantPendingAwardServer(CharacterMaster master, PlayerRouletteState state)
        {
            RouletteItemEntry award = state.PendingAward;
            state.PendingAward = null;
            if (award != null)
            {
                Give(master, award.PickupDef);
            }
        }

        /// <summary>The banner closes once the player declined, or holds the accepted pickup.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExecuteVoidDecisionOnServer(CharacterMaster master, PlayerRouletteState state, bool accepted)
        {
            PickupDef pickup = state.PendingVoid.PickupDef;
            if (accepted)
            {
                Give(master, pickup);
            }

            if (!accepted || pickup.equipmentIndex == EquipmentIndex.None ||
                UI.VoidDecisionBanner.IsDelivered(master, pickup.equipmentIndex))
            {
                state.PendingVoid = null;
            }
        }

        private static void Give(CharacterMaster master, PickupDef pickup)
        {
            if (pickup.equipmentIndex != EquipmentIndex.None)
            {
                GiveEquipmentServer(master, pickup.equipmentIndex);
            }
            else
            {
                master.inventory.GiveItemPermanent(pickup.itemIndex, 1);
            }
        }

        /// <summary>
        /// Drops the replaced equipment through its EquipmentDef, whose index is the vanilla one
        /// for a Quality equipment, so that one drops as the plain version.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GiveEquipmentServer(CharacterMaster master, EquipmentIndex equipmentIndex)
        {
            EquipmentIndex replaced = master.inventory.currentEquipmentIndex;
            master.inventory.SetEquipmentIndex(equipmentIndex);
            if (replaced != EquipmentIndex.None)
            {
                PickupIndex drop = PickupCatalog.FindPickupIndex(EquipmentCatalog.GetEquipmentDef(replaced).equipmentIndex);
                PickupDropletController.CreatePickupDroplet(drop, default, default);
            }
        }
    }

    public static class CasinoServerService
    {
        /// <summary>A lost Life Bet is a hard kill.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExecutePendingCasinoAward(CharacterMaster master, PendingCasinoAward award)
        {
            if (award.isLifeBet && !award.lifeSurvived)
            {
                master.TrueKill(master.GetBody().gameObject, null, new DamageTypeCombo { damageType = DamageType.BypassArmor });
            }
        }
    }

    /// <summary>Russian whatever the Language setting: the chest broadcast and chaos-event lines.</summary>
    public static class Announcements
    {
        public static void BroadcastChestOpened(string playerName, string itemName) =>
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = $"{playerName} открыл сундук рулетки и получил {itemName}!" });

        public static void AnnounceMeteorShower(int seconds) =>
            Chat.AddMessage($"Событие хаоса: метеоритный дождь на {seconds} сек.");
    }
}

namespace ItemRoulette.Core.Modules
{
    public class Module
    {
        public Module(string name) => Name = name;

        public string Name { get; }
        public bool Active { get; private set; }

        public void Initialize() => Active = true;

        public void Cleanup() => Active = false;
    }

    public static class ModuleManager
    {
        private static readonly List<Module> _modules = new List<Module> { new Module("DropSuppression"), new Module("RouletteUI") };

        public static IList<Module> Modules => _modules;
    }
}

namespace ItemRoulette.UI
{
    /// <summary>Whether each of ItemRoulette's menus is open.</summary>
    public static class RouletteHud
    {
        public static bool ReelOpen;
        public static bool CasinoOpen;
        public static bool AdminMenuOpen;
    }

    public static class VoidDecisionBanner
    {
        /// <summary>
        /// Compares the slot with the equipment's def index, which a Quality equipment shares with
        /// its vanilla base, so the check never passes for one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsDelivered(CharacterMaster master, EquipmentIndex equipmentIndex) =>
            master.inventory.currentEquipmentIndex == EquipmentCatalog.GetEquipmentDef(equipmentIndex).equipmentIndex;
    }
}
