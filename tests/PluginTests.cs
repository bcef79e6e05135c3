/*
 * Checks how the patcher loads and unloads: its load message and patch count, a warning for
 * another ItemRoulette version, staying idle without ItemRoulette, and the artifact's English and
 * Russian text and drawn icons. It also checks the error when R2API refuses that artifact, the six
 * Risk of Options checkboxes and unloading. Load given names loads only those plugins, and
 * destroying Chainloader.ManagerObject unloads them.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using UnityEngine;
using Xunit;

public class PluginTests : GameTest
{
    [Fact]
    public void LoadsWithEveryPatchApplied()
    {
        if (InFreshGame()) return;
        Load();
        Assert.Contains("[Info   :ItemRoulettePatcher] ItemRoulettePatcher 1.0.0 loaded (patching ItemRoulette 1.4.4).", Log.ToString());
        Assert.DoesNotContain("[Warning", Log.ToString());
        Assert.DoesNotContain("[Error", Log.ToString());
        // RequireArtifact defaults to true, and all 10 patches are applied.
        Assert.True(Option("General", "RequireArtifact").Value);
        Assert.Equal(10, PatchedMethods);
    }

    [Fact]
    public void AnotherItemRouletteVersionOnlyWarns()
    {
        if (InFreshGame()) return;
        Load("ItemRoulette");
        PluginInfo itemRoulette = Chainloader.PluginInfos["com.user.itemroulette"];
        // The metadata is swapped after ItemRoulette loads but before the patcher does, so the
        // patcher's version check sees 1.5.0 against the 1.4.4 it targets; it warns and still
        // loads.
        itemRoulette.Metadata = new BepInPlugin("com.user.itemroulette", "ItemRoulette", "1.5.0");
        Load("ItemRoulettePatcher");
        Assert.Contains("[Warning:ItemRoulettePatcher] ItemRoulette 1.5.0 is installed but these patches were written against 1.4.4.", Log.ToString());
        Assert.Contains("ItemRoulettePatcher 1.0.0 loaded", Log.ToString());
    }

    [Fact]
    public void WithoutItemRouletteStaysIdle()
    {
        if (InFreshGame()) return;
        Load("ItemRoulettePatcher");
        Frames(20);
        Object.Destroy(Chainloader.ManagerObject);
        // After twenty frames and an unload, the trimmed log must hold exactly this one error, so
        // an idle patcher logs nothing per frame or on unload.
        Assert.Equal("[Error  :ItemRoulettePatcher] ItemRoulette is not loaded; the patcher has nothing to patch and will stay idle.",
            Log.ToString().Trim());
        Assert.Equal(0, PatchedMethods);
    }

    [Fact]
    public void RegistersTheArtifactWithTextAndIcons()
    {
        if (InFreshGame()) return;
        Load();
        ArtifactDef artifact = ArtifactCatalog.FindArtifactDef("ItemRoulettePatcher_Roulette");
        Assert.Equal("Artifact of the Roulette", Language.GetString(artifact.nameToken));
        Assert.StartsWith("Enables the ItemRoulette mod for this run", Language.GetString(artifact.descriptionToken));
        // Switching to ru gives the same tokens their Russian text.
        Language.currentLanguageName = "ru";
        Assert.Equal("Артефакт Рулетки", Language.GetString(artifact.nameToken));
        Assert.StartsWith("Включает мод ItemRoulette в этом забеге", Language.GetString(artifact.descriptionToken));

        Color[] selected = artifact.smallIconSelectedSprite.texture.GetPixels();
        Color[] deselected = artifact.smallIconDeselectedSprite.texture.GetPixels();
        // The icons are 128 × 128, so GetPixels returns 16384 colors.
        Assert.Equal(128 * 128, selected.Length);
        Assert.Contains(selected, c => c.r > 0.9f && c.g > 0.8f && c.b < 0.3f); // gold rim
        Assert.Contains(selected, c => c.r > 0.7f && c.g < 0.2f); // red pockets
        // Every deselected pixel has equal r, g and b, so that icon is grey.
        Assert.All(deselected, c => Assert.True(c.r == c.g && c.g == c.b));
    }

    [Fact]
    public void RefusedArtifactIsLoggedAndNeverGates()
    {
        if (InFreshGame()) return;
        // Another artifact already has the name, so R2API refuses the patcher's.
        R2API.ContentAddition.AddArtifactDef(new ArtifactDef { cachedName = "ItemRoulettePatcher_Roulette" });
        Load();
        Assert.Contains("[Error  :ItemRoulettePatcher] R2API refused the roulette artifact; ItemRoulette will not be gated.", Log.ToString());
        // ItemRoulette stays on with no rule book for 3 s and in a run without the artifact.
        Frames(20);
        new Run { ruleBook = new RuleBook() }.Start();
        // A gated ItemRoulette would turn off with this empty rule book, so staying on shows the
        // gate never runs.
        Assert.True(RouletteOn);
        Assert.Equal(0, Logged("mechanics OFF"));
    }

    [Fact]
    public void RegistersSixCheckboxesWithRiskOfOptions()
    {
        if (InFreshGame()) return;
        Load();
        // The description is keyed by PatcherGuid, because SetModDescription stores it under the
        // mod GUID.
        Assert.Equal("Fixes and an on/off artifact for the ItemRoulette mod.", ModSettingsManager.Descriptions[PatcherGuid]);
        var expected = new[]
        {
            Option("General", "RequireArtifact"), Option("Fixes", "PreserveQualityEquipment"), Option("Fixes", "DuplicatorOnRouletteItems"),
            Option("Fixes", "LifeBetRespectsExtraLives"), Option("Fixes", "PauseWhileOpen"), Option("Localization", "TranslateRussianFallbackText"),
        };
        // Each option must be a CheckBoxOption over the very ConfigEntry that Option returns, in
        // this order.
        Assert.Equal(expected, ModSettingsManager.Options.Cast<CheckBoxOption>().Select(option => option.ConfigEntry));
    }

    [Fact]
    public void WithoutRiskOfOptionsRegistersNothing()
    {
        if (InFreshGame()) return;
        Load("ItemRoulette", "ItemQualities", "ItemRoulettePatcher");
        // Risk of Options is left out of Load, so nothing is registered, and its absence is not an
        // error.
        Assert.Empty(ModSettingsManager.Descriptions);
        Assert.Empty(ModSettingsManager.Options);
        Assert.DoesNotContain("[Error", Log.ToString());
    }

    [Fact]
    public void UnloadReleasesPauseAndGateAndRemovesPatches()
    {
        if (InFreshGame()) return;
        Load();
        // An empty run rule book with the reel open makes the gate turn ItemRoulette off and the
        // pause set timeScale to 0.
        new Run { ruleBook = new RuleBook() }.Start();
        ItemRoulette.UI.RouletteHud.ReelOpen = true;
        Frames(1);
        Assert.False(RouletteOn);
        Assert.Equal(0f, Time.timeScale);

        // Unloading undoes both and removes all ten patches: ItemRoulette is back on and timeScale
        // back at 1.
        Object.Destroy(Chainloader.ManagerObject);
        Assert.True(RouletteOn);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, PatchedMethods);
    }
}
