/*
 * Checks the patcher's changes to ItemRoulette: roulette wins and Void decisions that feed the
 * Duplicator item, a lost life bet that may spend an extra life, Quality equipment kept through a
 * swap, English for Russian-only texts, and a single-player pause while a roulette menu is open.
 * ItemRoulette's server services are called directly with a prepared PlayerRouletteState or
 * PendingCasinoAward. Each change is checked at its option's default and, where the test sets the
 * option, again with it switched.
 */
using System.Linq;
using ItemQualities;
using ItemRoulette.Core;
using ItemRoulette.UI;
using RoR2;
using UnityEngine;
using Xunit;

public class PatchTests : GameTest
{
    private static PlayerRouletteState Award(PickupDef pickup) =>
        new PlayerRouletteState { PendingAward = new RouletteItemEntry { PickupDef = pickup } };

    /// <summary>
    /// A fresh master with a body and one permanent Duplicator, whose copies show up below as
    /// temporary stacks.
    /// </summary>
    private static CharacterMaster DuplicatorHolder()
    {
        var master = new CharacterMaster();
        master.SpawnBody();
        master.inventory.GiveItemPermanent(DLC3Content.Items.Duplicator.itemIndex, 1);
        return master;
    }

    [Fact]
    public void RouletteItemsTriggerTheDuplicator()
    {
        if (InFreshGame()) return;
        Load();
        ItemDef item = ItemCatalog.Register(new ItemDef { tier = ItemTier.Tier1 });
        CharacterMaster master = DuplicatorHolder();
        ServerSpinService.GrantPendingAwardServer(master, Award(new PickupDef { itemIndex = item.itemIndex }));
        Assert.Equal(1, master.inventory.permanentStacks[item.itemIndex]);
        // The award gives one permanent stack, and the Duplicator adds one temporary stack of the
        // same item.
        Assert.Equal(1f, master.inventory.temporaryStacks[item.itemIndex]);

        var state = new PlayerRouletteState { PendingVoid = new RouletteItemEntry { PickupDef = new PickupDef { itemIndex = item.itemIndex } } };
        ServerSpinService.ExecuteVoidDecisionOnServer(master, state, true);
        // The Void decision with true also triggers the Duplicator, so temporary stacks go from 1
        // to 2.
        Assert.Equal(2f, master.inventory.temporaryStacks[item.itemIndex]);
    }

    [Fact]
    public void DuplicatorFollowsTagsOptionAndStack()
    {
        if (InFreshGame()) return;
        Load();
        // Ten other items of the tier, so that a roll seldom gives the item itself.
        for (int i = 0; i < 10; i++)
        {
            ItemCatalog.Register(new ItemDef { tier = ItemTier.Tier2 });
        }

        ItemDef sameItem = ItemCatalog.Register(new ItemDef { tier = ItemTier.Tier2, tags = new[] { (ItemTag)31 } });
        ItemDef lowHealth = ItemCatalog.Register(new ItemDef { tier = ItemTier.Tier2, tags = new[] { ItemTag.LowHealth } });
        CharacterMaster master = DuplicatorHolder();
        ServerSpinService.GrantPendingAwardServer(master, Award(new PickupDef { itemIndex = sameItem.itemIndex }));
        // The copy must be sameItem itself, out of at least twelve Tier2 items now registered.
        Assert.Equal(new[] { sameItem.itemIndex }, master.inventory.temporaryStacks.Keys);
        ServerSpinService.GrantPendingAwardServer(master, Award(new PickupDef { itemIndex = lowHealth.itemIndex }));
        // The LowHealth item gets no copy, leaving sameItem's entry as the only one.
        Assert.Single(master.inventory.temporaryStacks);

        var withoutDuplicator = new CharacterMaster();
        ServerSpinService.GrantPendingAwardServer(withoutDuplicator, Award(new PickupDef { itemIndex = sameItem.itemIndex }));
        Assert.Empty(withoutDuplicator.inventory.temporaryStacks);

        Option("Fixes", "DuplicatorOnRouletteItems").Value = false;
        master = DuplicatorHolder();
        ServerSpinService.GrantPendingAwardServer(master, Award(new PickupDef { itemIndex = sameItem.itemIndex }));
        // With DuplicatorOnRouletteItems off, even a holder gets no copy, so the copies above come
        // from the option's default of on.
        Assert.Empty(master.inventory.temporaryStacks);
    }

    [Fact]
    public void LostLifeBetIsAnOrdinaryDeathWhenOptedIn()
    {
        if (InFreshGame()) return;
        Load();
        Option("Fixes", "LifeBetRespectsExtraLives").Value = true;
        var master = new CharacterMaster { extraLives = 1 };
        CharacterBody body = master.SpawnBody();
        CasinoServerService.ExecutePendingCasinoAward(master, new PendingCasinoAward { isLifeBet = true });
        Assert.False(body.healthComponent.alive);
        // The lost bet (lifeSurvived false) kills the body, and its killing blow names the body
        // itself as killer, no inflictor and BypassArmor.
        Assert.Equal((body.gameObject, (GameObject)null, DamageType.BypassArmor),
            (body.healthComponent.killingBlow.killer, body.healthComponent.killingBlow.inflictor, body.healthComponent.killingBlow.damageType.damageType));
        // As an ordinary death it spends the extra life: GetBody returns a living body and
        // extraLives goes from 1 to 0.
        Assert.True(master.GetBody().healthComponent.alive);
        Assert.Equal(0, master.extraLives);
    }

    [Fact]
    public void LifeBetByDefaultAndOtherKillsStayHard()
    {
        if (InFreshGame()) return;
        Load();
        var master = new CharacterMaster { extraLives = 1 };
        CharacterBody body = master.SpawnBody();
        CasinoServerService.ExecutePendingCasinoAward(master, new PendingCasinoAward { isLifeBet = true });
        Assert.False(body.healthComponent.alive);
        // By default the lost bet is a hard kill with no respawn, so GetBody still returns the
        // dead body.
        Assert.Same(body, master.GetBody());

        // With the option on, a true kill outside a lost bet is still one.
        Option("Fixes", "LifeBetRespectsExtraLives").Value = true;
        body = master.SpawnBody();
        // lifeSurvived true marks this bet as won, so the TrueKill below must stay a hard kill:
        // the same dead body, and extraLives still 1.
        CasinoServerService.ExecutePendingCasinoAward(master, new PendingCasinoAward { isLifeBet = true, lifeSurvived = true });
        master.TrueKill(null, null, default);
        Assert.Same(body, master.GetBody());
        Assert.False(body.healthComponent.alive);
        Assert.Equal(1, master.extraLives);
    }

    /// <summary>A roulette win replaces a Quality equipment, then a Void decision gives it back.</summary>
    private static (PickupIndex Dropped, bool BannerOpen, EquipmentIndex Quality) SwapQualityEquipment()
    {
        EquipmentIndex plain = EquipmentCatalog.Register(new EquipmentDef());
        EquipmentIndex won = EquipmentCatalog.Register(new EquipmentDef());
        // quality is a Quality tier of plain, equipped before won replaces it.
        EquipmentIndex quality = QualityCatalog.AddQualityTier(plain);
        var master = new CharacterMaster();
        master.inventory.SetEquipmentIndex(quality);
        ServerSpinService.GrantPendingAwardServer(master, Award(new PickupDef { equipmentIndex = won }));
        var state = new PlayerRouletteState { PendingVoid = new RouletteItemEntry { PickupDef = new PickupDef { equipmentIndex = quality } } };
        ServerSpinService.ExecuteVoidDecisionOnServer(master, state, true);
        // Reports the first dropped pickup and whether PendingVoid, the open banner, is still set.
        return (PickupDropletController.droplets[0], state.PendingVoid != null, quality);
    }

    [Fact]
    public void QualityEquipmentDropsAtItsTierAndItsBannerCloses()
    {
        if (InFreshGame()) return;
        Load();
        var (dropped, bannerOpen, quality) = SwapQualityEquipment();
        // By default the drop is the Quality tier's own pickup, and PendingVoid is cleared.
        Assert.Equal(PickupCatalog.FindPickupIndex(quality), dropped);
        Assert.False(bannerOpen);
    }

    [Fact]
    public void QualityOptionOffKeepsItemRouletteAsItWas()
    {
        if (InFreshGame()) return;
        Load();
        Option("Fixes", "PreserveQualityEquipment").Value = false;
        var (dropped, bannerOpen, quality) = SwapQualityEquipment();
        // With PreserveQualityEquipment off, the drop is another pickup and PendingVoid stays set.
        Assert.NotEqual(PickupCatalog.FindPickupIndex(quality), dropped);
        Assert.True(bannerOpen);
    }

    [Fact]
    public void WithoutItemQualitiesNothingIsPatched()
    {
        if (InFreshGame()) return;
        // Loading only ItemRoulette and the patcher leaves 7 patched methods against the 10 with
        // every plugin, so three depend on ItemQualities.
        Load("ItemRoulette", "ItemRoulettePatcher");
        Assert.Contains("[Info   :ItemRoulettePatcher] ItemQualities is not loaded", Log.ToString());
        Assert.Equal(7, PatchedMethods);
    }

    [Fact]
    public void RussianOnlyTextsReachThePlayerInEnglish()
    {
        if (InFreshGame()) return;
        Load();
        // TranslateRussianFallbackText is left at its default and ItemRoulette's language isn't
        // Russian, so both chat lines and the item description come out in English.
        Announcements.BroadcastChestOpened("Commando", "Sale Star");
        Announcements.AnnounceMeteorShower(30);
        Assert.Equal(new[] { "Commando opened a roulette chest and got Sale Star!", "Chaos event: meteor shower for 30 s." }, Chat.log);
        Assert.Equal("During a Sale Star sale, every chest on the stage costs 0 gold.", Language.GetString("ITEM_LOWERPRICEDCHESTS_DESC"));
    }

    [Fact]
    public void RussianTextStaysWhenItemRouletteIsRussian()
    {
        if (InFreshGame()) return;
        Load();
        // With ItemRoulette set to Russian its Russian text is wanted, so it stays unchanged and
        // no warning is logged.
        ItemRouletteConfig.Language.Value = "Russian";
        Announcements.BroadcastChestOpened("Commando", "Sale Star");
        Assert.Equal("Commando открыл сундук рулетки и получил Sale Star!", Chat.log.Single());
        Assert.DoesNotContain("[Warning", Log.ToString());
    }

    [Fact]
    public void UnknownRussianTextIsLoggedOnce()
    {
        if (InFreshGame()) return;
        Load();
        Chat.AddMessage("Новое событие");
        Chat.AddMessage("Новое событие");
        // Unknown Russian text passes unchanged both times, yet the warning is logged once, so
        // repeats of the same text are not logged again.
        Assert.Equal(new[] { "Новое событие", "Новое событие" }, Chat.log);
        Assert.Equal(1, Logged("[Warning:ItemRoulettePatcher] Untranslated Russian text from ItemRoulette: Новое событие"));
    }

    [Fact]
    public void PausesSinglePlayerWhileAMenuIsOpen()
    {
        if (InFreshGame()) return;
        Load();
        // From this 0.5, one frame with the reel open gives 0, and one frame after it closes gives
        // back 0.5, not a fixed 1.
        Time.timeScale = 0.5f;
        RouletteHud.ReelOpen = true;
        Frames(1);
        Assert.Equal(0f, Time.timeScale);
        RouletteHud.ReelOpen = false;
        Frames(1);
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void NeverPausesMultiplayer()
    {
        if (InFreshGame()) return;
        Load();
        // With isInSinglePlayer cleared, an open casino leaves timeScale at 1 after a frame.
        RoR2Application.isInSinglePlayer = false;
        RouletteHud.CasinoOpen = true;
        Frames(1);
        Assert.Equal(1f, Time.timeScale);
    }
}
