// Stand-in for Risk of Rain 2 (RoR2): just the catalogs, inventories, characters, chat, language
// and run/lobby state that the plug-ins touch, each doing its plain job so that its result can be
// read. Methods that the patches hook are kept from inlining, as in the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum ArtifactIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, NoTier }
    public enum ItemTag { WorldUnique = 7, LowHealth = 15 }
    public enum DamageType { Generic = 0, BypassArmor = 2 }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
    }

    public record struct PickupIndex(int value);

    public class PickupDef
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public static class PickupCatalog
    {
        /// <summary>Equipment pickups are numbered after a block kept for items.</summary>
        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) => new PickupIndex(100000 + (int)equipmentIndex);
    }

    public static class PickupDropletController
    {
        /// <summary>Every droplet created, oldest first.</summary>
        public static readonly List<PickupIndex> droplets = new List<PickupIndex>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) => droplets.Add(pickupIndex);
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier;
        public ItemTag[] tags = new ItemTag[0];

        public bool ContainsTag(ItemTag tag) => tags.Contains(tag);

        public bool DoesNotContainTag(ItemTag tag) => !ContainsTag(tag);

        /// <summary>The game's own pickup grant: the item, then the Duplicator's temporary copy.</summary>
        public static void AttemptGrant(CharacterBody body, ItemIndex itemIndex)
        {
            body.inventory.GiveItemPermanent(itemIndex, 1);
            if (body.inventory.GetItemCountEffective(DLC3Content.Items.Duplicator) > 0)
            {
                HandleDuplicator(Util.RollTemporaryItemFromItemIndex(itemIndex), body, 1f);
            }

            static void HandleDuplicator(ItemIndex itemIndex, CharacterBody body, float amount) =>
                body.inventory.GiveItemTemp(itemIndex, amount);
        }
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> ItemDefs = new List<ItemDef>();

        public static ItemDef GetItemDef(ItemIndex itemIndex) => (int)itemIndex >= 0 && (int)itemIndex < ItemDefs.Count ? ItemDefs[(int)itemIndex] : null;

        /// <summary>Gives the def the next index; the game does this when its catalogs load.</summary>
        public static ItemDef Register(ItemDef def)
        {
            def.itemIndex = (ItemIndex)ItemDefs.Count;
            ItemDefs.Add(def);
            return def;
        }

        internal static IEnumerable<ItemDef> allItemDefs => ItemDefs;
    }

    public static class DLC3Content
    {
        public static class Items
        {
            public static readonly ItemDef Duplicator = ItemCatalog.Register(new ItemDef { name = "Duplicator", tier = ItemTier.NoTier });
        }
    }

    public static class Util
    {
        private static readonly System.Random Random = new System.Random();

        /// <summary>A random item of the same tier, the item itself among them.</summary>
        public static ItemIndex RollTemporaryItemFromItemIndex(ItemIndex itemIndex)
        {
            ItemTier tier = ItemCatalog.GetItemDef(itemIndex).tier;
            ItemDef[] pool = ItemCatalog.allItemDefs.Where(def => def.tier == tier).ToArray();
            return pool[Random.Next(pool.Length)].itemIndex;
        }
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public static class EquipmentCatalog
    {
        private static readonly List<EquipmentDef> EquipmentDefs = new List<EquipmentDef>();

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => EquipmentDefs[(int)equipmentIndex];

        /// <summary>Adds an index for the def. A def listed before keeps the index it has.</summary>
        public static EquipmentIndex Register(EquipmentDef def)
        {
            EquipmentDefs.Add(def);
            var index = (EquipmentIndex)(EquipmentDefs.Count - 1);
            if (def.equipmentIndex == EquipmentIndex.None)
            {
                def.equipmentIndex = index;
            }

            return index;
        }
    }

    public class Inventory : MonoBehaviour
    {
        public readonly Dictionary<ItemIndex, int> permanentStacks = new Dictionary<ItemIndex, int>();
        public readonly Dictionary<ItemIndex, float> temporaryStacks = new Dictionary<ItemIndex, float>();

        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GiveItemPermanent(ItemIndex itemIndex, int count) =>
            permanentStacks[itemIndex] = permanentStacks.TryGetValue(itemIndex, out int had) ? had + count : count;

        public void GiveItemTemp(ItemIndex itemIndex, float amount) =>
            temporaryStacks[itemIndex] = temporaryStacks.TryGetValue(itemIndex, out float had) ? had + amount : amount;

        public int GetItemCountEffective(ItemDef itemDef)
        {
            permanentStacks.TryGetValue(itemDef.itemIndex, out int permanent);
            temporaryStacks.TryGetValue(itemDef.itemIndex, out float temporary);
            return permanent + (int)Math.Ceiling(temporary);
        }

        public void SetEquipmentIndex(EquipmentIndex equipmentIndex) => currentEquipmentIndex = equipmentIndex;
    }

    public class CharacterMaster : MonoBehaviour
    {
        private CharacterBody _body;

        public Inventory inventory { get; } = new Inventory();

        /// <summary>Stands for the items that bring a dead body back (Dio's Best Friend and the like).</summary>
        public int extraLives;

        public CharacterBody GetBody() => _body;

        public CharacterBody SpawnBody()
        {
            var bodyObject = new GameObject(name + "Body");
            _body = bodyObject.AddComponent<CharacterBody>();
            _body.master = this;
            _body.healthComponent = bodyObject.AddComponent<HealthComponent>();
            _body.healthComponent.body = _body;
            return _body;
        }

        /// <summary>A hard kill: no extra life brings the body back.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrueKill(GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageTypeOverride)
        {
            if (_body)
            {
                _body.healthComponent.Die(killerOverride, inflictorOverride, damageTypeOverride, false);
            }
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public CharacterMaster master;
        public HealthComponent healthComponent;

        public Inventory inventory => master.inventory;
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;

        public bool alive { get; private set; } = true;

        /// <summary>Who and what dealt the blow that killed this body.</summary>
        public (GameObject killer, GameObject inflictor, DamageTypeCombo damageType) killingBlow;

        /// <summary>An ordinary death, after which an extra life brings the character back.</summary>
        public void Suicide(GameObject killerOverride, GameObject inflictorOverride, DamageTypeCombo damageType) =>
            Die(killerOverride, inflictorOverride, damageType, true);

        internal void Die(GameObject killer, GameObject inflictor, DamageTypeCombo damageType, bool revivable)
        {
            alive = false;
            killingBlow = (killer, inflictor, damageType);
            if (revivable && body.master.extraLives > 0)
            {
                body.master.extraLives--;
                body.master.SpawnBody();
            }
        }
    }

    public static class Language
    {
        /// <summary>Language name to token to text; the empty name holds the default text.</summary>
        internal static readonly Dictionary<string, Dictionary<string, string>> Strings = new Dictionary<string, Dictionary<string, string>>();

        public static string currentLanguageName = "en";

        /// <summary>The text in the current language, else the default text, else the token.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string token) => Find(currentLanguageName, token) ?? Find("", token) ?? token;

        private static string Find(string language, string token) =>
            Strings.TryGetValue(language, out var texts) && texts.TryGetValue(token, out string text) ? text : null;
    }

    public static class Chat
    {
        /// <summary>The local chat log, newest last.</summary>
        public static readonly List<string> log = new List<string>();

        public class SimpleChatMessage
        {
            public string baseToken;
        }

        /// <summary>Sent to every player; here the one local player.</summary>
        public static void SendBroadcastChat(SimpleChatMessage message) => AddMessage(Language.GetString(message.baseToken));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddMessage(string message) => log.Add(message);
    }

    public static class RoR2Application
    {
        public static bool isInSinglePlayer = true;
    }

    public class ArtifactDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public string descriptionToken;
        public Sprite smallIconSelectedSprite;
        public Sprite smallIconDeselectedSprite;
        public ArtifactIndex artifactIndex = ArtifactIndex.None;
    }

    public static class ArtifactCatalog
    {
        internal static readonly List<ArtifactDef> ArtifactDefs = new List<ArtifactDef>();

        public static ArtifactDef FindArtifactDef(string cachedName) => ArtifactDefs.FirstOrDefault(def => def.cachedName == cachedName);
    }

    public class RuleChoiceDef
    {
        public ArtifactIndex artifactIndex = ArtifactIndex.None;
    }

    /// <summary>One rule for each artifact, with an on and an off choice.</summary>
    public static class RuleCatalog
    {
        public static int ruleCount => ArtifactCatalog.ArtifactDefs.Count;
    }

    public class RuleBook
    {
        public readonly HashSet<ArtifactIndex> enabledArtifacts = new HashSet<ArtifactIndex>();

        public RuleChoiceDef GetRuleChoice(int ruleIndex) => new RuleChoiceDef
        {
            artifactIndex = enabledArtifacts.Contains((ArtifactIndex)ruleIndex) ? (ArtifactIndex)ruleIndex : ArtifactIndex.None,
        };
    }

    public class PreGameController : MonoBehaviour
    {
        public static PreGameController instance;

        public static event Action<PreGameController, RuleBook> onPreGameControllerSetRuleBookGlobal;

        public RuleBook readOnlyRuleBook { get; private set; }

        /// <summary>The lobby's rule-book change, as when a player clicks an artifact.</summary>
        public void SetRuleBook(RuleBook ruleBook)
        {
            readOnlyRuleBook = ruleBook;
            onPreGameControllerSetRuleBookGlobal?.Invoke(this, ruleBook);
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;

        public static event Action<Run> onRunStartGlobal;

        public RuleBook ruleBook;

        public void Start()
        {
            instance = this;
            onRunStartGlobal?.Invoke(this);
        }
    }
}
