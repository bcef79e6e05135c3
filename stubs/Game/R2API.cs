// Stand-in for R2API's LanguageAPI and ContentAddition: they hand text and artifacts straight to
// the game stand-in's Language and ArtifactCatalog.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class LanguageAPI
    {
        /// <summary>The default text, shown in any language that has none of its own.</summary>
        public static void Add(string key, string value) => Add(key, value, "");

        public static void Add(string key, string value, string language)
        {
            if (!Language.Strings.TryGetValue(language, out var texts))
            {
                Language.Strings[language] = texts = new Dictionary<string, string>();
            }

            texts[key] = value;
        }
    }

    public static class ContentAddition
    {
        /// <summary>Refuses a def whose name another artifact already has.</summary>
        public static bool AddArtifactDef(ArtifactDef artifactDef)
        {
            if (ArtifactCatalog.FindArtifactDef(artifactDef.cachedName) != null)
            {
                return false;
            }

            artifactDef.artifactIndex = (ArtifactIndex)ArtifactCatalog.ArtifactDefs.Count;
            ArtifactCatalog.ArtifactDefs.Add(artifactDef);
            return true;
        }
    }
}
