/*
 * Registers the roulette artifact through R2API, with English and Russian text and a generated
 * on/off icon, and publishes it as Def only when R2API accepts it.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace ItemRoulettePatcher
{
    /// <summary>
    /// The "Artifact of the Roulette". ItemRoulette ships no artifact, so this is the
    /// only way to give players an on/off switch: each run, the lobby artifact choice
    /// decides whether ItemRoulette is active (see <see cref="RouletteGate"/>).
    /// </summary>
    internal static class RouletteArtifact
    {
        /// <summary>
        /// Language tokens: the artifact stores only these keys, and LanguageAPI maps them to text.
        /// </summary>
        private const string NameToken = "ITEMROULETTEPATCHER_ARTIFACT_NAME";
        private const string DescriptionToken = "ITEMROULETTEPATCHER_ARTIFACT_DESC";

        public static ArtifactDef Def { get; private set; }

        public static void Register()
        {
            LanguageAPI.Add(NameToken, "Artifact of the Roulette");
            LanguageAPI.Add(DescriptionToken,
                "Enables the ItemRoulette mod for this run: the on-screen item reel, replaced chests and drops, the " +
                "casino roulette, Life Bet and chaos events.\n" +
                "<style=cStack>Leave it disabled to play the run without ItemRoulette's mechanics.</style>");
            // The same tokens with the language argument "ru", so Russian clients get this text;
            // other languages use the strings added without a language.
            LanguageAPI.Add(NameToken, "Артефакт Рулетки", "ru");
            LanguageAPI.Add(DescriptionToken,
                "Включает мод ItemRoulette в этом забеге: рулетку предметов на экране, замену сундуков и наград, " +
                "казино-рулетку, ставку жизни и события хаоса.\n" +
                "<style=cStack>Оставьте выключенным, чтобы играть без механик ItemRoulette.</style>",
                "ru");

            var def = ScriptableObject.CreateInstance<ArtifactDef>();
            // The def's internal name, separate from the displayed name token.
            def.cachedName = "ItemRoulettePatcher_Roulette";
            def.nameToken = NameToken;
            def.descriptionToken = DescriptionToken;
            def.smallIconSelectedSprite = ArtifactIcon.Create(true);
            def.smallIconDeselectedSprite = ArtifactIcon.Create(false);
            if (!ContentAddition.AddArtifactDef(def))
            {
                Plugin.Log.LogError("R2API refused the roulette artifact; ItemRoulette will not be gated.");
                return;
            }

            // Left null on failure, so RouletteGate.Desired finds no artifact and keeps
            // ItemRoulette on.
            Def = def;
        }
    }
}
