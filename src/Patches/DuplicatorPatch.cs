/*
 * Adds a Substandard Duplicator temporary copy to items granted inside two ItemRoulette server
 * methods. A Harmony prefix on each method opens a per-thread Scope naming the master and the item
 * to watch. A finalizer puts back whatever scope was open before, so nested or throwing calls
 * leave nothing stale. A postfix on Inventory.GiveItemPermanent checks the open scope and handles
 * the first matching grant: the award path watches only the pending award's item, and the Void
 * path takes any item.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RoR2;

namespace ItemRoulettePatcher.Patches
{
    /// <summary>
    /// ItemRoulette fix: items won through the mod (roulette spins and accepted Void items)
    /// never passed through the Substandard Duplicator. This adds the temporary copy the
    /// game's own pickup path would add, through the game's HandleDuplicator helper when it
    /// can be found and a plain temporary-item grant otherwise.
    /// </summary>
    internal static class DuplicatorPatch
    {
        /// <summary>
        /// Item tags referenced by raw value: an item with the first tag gets a temporary copy of
        /// itself, and an item with the second gets none.
        /// </summary>
        private const ItemTag SameItemTag = (ItemTag)31;
        private const ItemTag ExcludedTag = (ItemTag)32;

        /// <summary>
        /// One Scope per wrapped call. Done limits the copy to a single grant per call; AnyItem
        /// lets any item match, otherwise only Expected does.
        /// </summary>
        private sealed class Scope
        {
            public CharacterMaster Master;
            public bool Done;
            public bool AnyItem;
            public ItemIndex Expected = ItemIndex.None;
        }

        /// <summary>
        /// Per thread, so a GiveItemPermanent call on another thread never sees a scope opened
        /// here.
        /// </summary>
        [ThreadStatic]
        private static Scope _scope;

        private static MethodInfo _handleDuplicator;
        private static FieldInfo _pendingAward;
        private static PropertyInfo _pickupDef;

        public static void Apply(Harmony harmony)
        {
            // Looked up by name prefix among ItemDef's static methods and later invoked with
            // (ItemIndex, CharacterBody, float), so the first match must take those arguments.
            _handleDuplicator = typeof(ItemDef).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name.StartsWith("<AttemptGrant>g__HandleDuplicator|", StringComparison.Ordinal));
            if (_handleDuplicator == null)
            {
                Plugin.Log.LogWarning("Could not find the game's HandleDuplicator; falling back to a plain temporary-item grant.");
            }

            var exit = new HarmonyMethod(typeof(DuplicatorPatch), nameof(ExitScope));

            Type stateType = ItemRouletteBridge.FindType("ItemRoulette.Core.PlayerRouletteState");
            Type entryType = ItemRouletteBridge.FindType("ItemRoulette.Core.RouletteItemEntry");
            _pendingAward = stateType == null ? null : AccessTools.Field(stateType, "PendingAward");
            _pickupDef = entryType == null ? null : AccessTools.Property(entryType, "PickupDef");
            // Both are needed to read the awarded item in EnterAwardScope, so nothing is patched
            // when either is missing.
            if (_pendingAward == null || _pickupDef == null)
            {
                Plugin.Log.LogWarning("PlayerRouletteState.PendingAward / RouletteItemEntry.PickupDef not found; Duplicator patch disabled.");
                return;
            }

            Wrap(harmony, "GrantPendingAwardServer",
                new HarmonyMethod(typeof(DuplicatorPatch), nameof(EnterAwardScope)), exit);
            Wrap(harmony, "ExecuteVoidDecisionOnServer",
                new HarmonyMethod(typeof(DuplicatorPatch), nameof(EnterVoidScope)), exit);

            MethodInfo giveItemPermanent = AccessTools.Method(typeof(Inventory), nameof(Inventory.GiveItemPermanent),
                new[] { typeof(ItemIndex), typeof(int) });
            if (giveItemPermanent == null)
            {
                Plugin.Log.LogWarning("Inventory.GiveItemPermanent(ItemIndex, int) not found; Duplicator patch disabled.");
                return;
            }

            harmony.Patch(giveItemPermanent,
                postfix: new HarmonyMethod(typeof(DuplicatorPatch), nameof(OnGiveItemPermanent)));
        }

        private static void Wrap(Harmony harmony, string methodName, HarmonyMethod enter, HarmonyMethod exit)
        {
            MethodBase target = ItemRouletteBridge.FindMethod("ItemRoulette.Core.ServerSpinService", methodName);
            if (target != null)
            {
                // A finalizer rather than a postfix, so the previous scope comes back even when
                // the target throws.
                harmony.Patch(target, prefix: enter, finalizer: exit);
            }
        }

        /// <summary>
        /// Harmony binds master and state by parameter name to the target's arguments. The outer
        /// scope is saved for ExitScope and cleared first, so a disabled or itemless call never
        /// matches grants against it. The pending award is read here, before the target runs and
        /// grants it.
        /// </summary>
        private static void EnterAwardScope(CharacterMaster master, object state, out Scope __state)
        {
            __state = _scope;
            _scope = null;
            if (!PluginConfig.DuplicatorOnRouletteItems.Value || !master || state == null)
            {
                return;
            }

            object award = _pendingAward.GetValue(state);
            var def = award == null ? null : _pickupDef.GetValue(award) as PickupDef;
            if (def != null && def.itemIndex != ItemIndex.None)
            {
                _scope = new Scope { Master = master, Expected = def.itemIndex };
            }
        }

        private static void EnterVoidScope(CharacterMaster master, out Scope __state)
        {
            __state = _scope;
            _scope = PluginConfig.DuplicatorOnRouletteItems.Value && master
                ? new Scope { Master = master, AnyItem = true }
                : null;
        }

        private static void ExitScope(Scope __state)
        {
            _scope = __state;
        }

        /// <summary>
        /// Example: an award scope expecting item 5 ignores a grant of item 7 and duplicates the
        /// first grant of 5. Once Done is set, it ignores every later grant.
        /// </summary>
        private static void OnGiveItemPermanent(Inventory __instance, ItemIndex itemIndex)
        {
            Scope scope = _scope;
            if (scope == null || scope.Done || !scope.Master || scope.Master.inventory != __instance ||
                (!scope.AnyItem && scope.Expected != itemIndex))
            {
                return;
            }

            // Set before duplicating, so neither a grant made during Duplicate nor an exception
            // can give a second copy within this scope.
            scope.Done = true;
            try
            {
                Duplicate(scope.Master, itemIndex);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"Substandard Duplicator patch failed for item {itemIndex}: {ex}");
            }
        }

        private static void Duplicate(CharacterMaster master, ItemIndex itemIndex)
        {
            Inventory inventory = master.inventory;
            if (!inventory || inventory.GetItemCountEffective(DLC3Content.Items.Duplicator) <= 0)
            {
                return;
            }

            ItemDef def = ItemCatalog.GetItemDef(itemIndex);
            if (!def)
            {
                return;
            }

            ItemIndex tempIndex = ItemIndex.None;
            // A tagged item copies itself. Items with the excluded tag, LowHealth or WorldUnique
            // get nothing. All others roll a temporary item, and that roll may also return None.
            if (def.ContainsTag(SameItemTag))
            {
                tempIndex = itemIndex;
            }
            else if (def.DoesNotContainTag(ExcludedTag) &&
                     def.DoesNotContainTag(ItemTag.LowHealth) &&
                     def.DoesNotContainTag(ItemTag.WorldUnique))
            {
                tempIndex = Util.RollTemporaryItemFromItemIndex(itemIndex);
            }

            if (tempIndex == ItemIndex.None)
            {
                return;
            }

            CharacterBody body = master.GetBody();
            // The game's helper needs a live body; when there is none, or the helper was not
            // found, the temporary item goes straight to the inventory.
            if (body && _handleDuplicator != null)
            {
                _handleDuplicator.Invoke(null, new object[] { tempIndex, body, 1f });
            }
            else
            {
                inventory.GiveItemTemp(tempIndex, 1f);
            }
        }
    }
}
