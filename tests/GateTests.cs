/*
 * Checks the gate that turns ItemRoulette on or off by the patcher's roulette artifact. The gate
 * follows the lobby's rule book, then the running game's. It turns off after twelve checks that
 * find no readable rule book, stays on with RequireArtifact cleared, and stops gating when
 * ItemRoulette's modules can't be found.
 */
using BepInEx.Bootstrap;
using ItemRoulette.Core.Modules;
using RoR2;
using UnityEngine;
using Xunit;

public class GateTests : GameTest
{
    /// <summary>
    /// An empty rule book reads as the artifact being off; with artifactOn the book enables the
    /// artifact registered under the patcher's name.
    /// </summary>
    private static RuleBook Book(bool artifactOn)
    {
        var book = new RuleBook();
        if (artifactOn)
        {
            book.enabledArtifacts.Add(ArtifactCatalog.FindArtifactDef("ItemRoulettePatcher_Roulette").artifactIndex);
        }

        return book;
    }

    [Fact]
    public void FollowsTheArtifactInLobbyAndRun()
    {
        if (InFreshGame()) return;
        Load();
        PreGameController.instance = new PreGameController();
        PreGameController.instance.SetRuleBook(Book(false));
        Assert.False(RouletteOn);
        PreGameController.instance.SetRuleBook(Book(true));
        Assert.True(RouletteOn);

        // The running game's rule book wins over the lobby's.
        new Run { ruleBook = Book(false) }.Start();
        Assert.False(RouletteOn);
        Run.instance.ruleBook = Book(true);
        Frames(1);
        Assert.True(RouletteOn);
    }

    [Fact]
    public void UnreadableRuleBookSwitchesOffAfterTwelveChecks()
    {
        if (InFreshGame()) return;
        Load();
        // Eight frames a second, and the gate checks on every other one.
        Frames(22, 0.125f);
        Assert.True(RouletteOn);
        // Checks fall on frames 1, 3, 5 and so on, so 22 frames make eleven, and this 23rd frame,
        // 2.875 s in, makes the twelfth.
        Frames(1, 0.125f);
        Assert.False(RouletteOn);
        Assert.Contains("Roulette artifact not enabled: ItemRoulette mechanics OFF.", Log.ToString());
    }

    [Fact]
    public void WithoutRequireArtifactStaysOn()
    {
        if (InFreshGame()) return;
        Load();
        Option("General", "RequireArtifact").Value = false;
        new Run { ruleBook = Book(false) }.Start();
        Frames(20);
        Assert.True(RouletteOn);
    }

    [Fact]
    public void MissingModulesStopGating()
    {
        if (InFreshGame()) return;
        ModuleManager.Modules.RemoveAt(1);
        Load();
        new Run { ruleBook = Book(false) }.Start();
        Frames(5);
        // Unloading before counting shows that five frames logged the missing modules once, not
        // once per check.
        Object.Destroy(Chainloader.ManagerObject);
        Assert.Equal(1, Logged("Could not find ItemRoulette's DropSuppression/RouletteUI modules"));
        // The rule book lacks the artifact, yet the first remaining module stays active, so the
        // gate switched nothing.
        Assert.True(ModuleManager.Modules[0].Active);
    }
}
