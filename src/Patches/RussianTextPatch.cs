using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using RoR2;

namespace ItemRoulettePatcher.Patches
{
    /// <summary>
    /// ItemRoulette 1.4.4 shows some texts in Russian whatever its Language setting. While that
    /// setting is not Russian, each such text in the table below reaches the player in English,
    /// in chat and wherever the game reads a string through its Language.
    /// </summary>
    internal static class RussianTextPatch
    {
        /// <summary>Whole texts; each group carries a name or number over to the English line.</summary>
        private static readonly (Regex Russian, string English)[] Translations =
        {
            Entry("(.+) открыл сундук рулетки и получил (.+)!", "$1 opened a roulette chest and got $2!"),
            Entry(@"Событие хаоса: метеоритный дождь на (\d+) сек\.", "Chaos event: meteor shower for $1 s."),
            Entry(@"Во время распродажи все сундуки на этапе стоят 0 золота\.", "During a Sale Star sale, every chest on the stage costs 0 gold."),
        };

        private static readonly HashSet<string> Logged = new HashSet<string>();

        public static void Apply(Harmony harmony)
        {
            MethodInfo addMessage = AccessTools.Method(typeof(Chat), nameof(Chat.AddMessage), new[] { typeof(string) });
            MethodInfo getString = AccessTools.Method(typeof(Language), nameof(Language.GetString), new[] { typeof(string) });
            if (addMessage == null || getString == null)
            {
                Plugin.Log.LogWarning("Chat.AddMessage(string) / Language.GetString(string) not found; Russian text patch disabled.");
                return;
            }

            harmony.Patch(addMessage, prefix: new HarmonyMethod(typeof(RussianTextPatch), nameof(OnAddMessage)));
            harmony.Patch(getString, postfix: new HarmonyMethod(typeof(RussianTextPatch), nameof(OnGetString)));
        }

        private static void OnAddMessage(ref string message)
        {
            Translate(ref message);
        }

        private static void OnGetString(ref string __result)
        {
            Translate(ref __result);
        }

        private static void Translate(ref string text)
        {
            // The game reads strings often, so the cheap checks come first and ItemRoulette's
            // language, read by reflection, only for Russian text. Options are read on each text.
            bool translate = PluginConfig.TranslateRussianFallbackText.Value;
            bool log = PluginConfig.LogUntranslatedRussian.Value;
            if (!(translate || log) || !HasCyrillic(text) || ItemRouletteBridge.IsRussian())
            {
                return;
            }

            foreach ((Regex russian, string english) in Translations)
            {
                Match match = russian.Match(text);
                if (match.Success)
                {
                    if (translate)
                    {
                        text = match.Result(english);
                    }

                    return;
                }
            }

            // Logged once per distinct text.
            if (log && Logged.Add(text))
            {
                Plugin.Log.LogWarning("Untranslated Russian text from ItemRoulette: " + text);
            }
        }

        private static bool HasCyrillic(string text)
        {
            if (text == null)
            {
                return false;
            }

            foreach (char c in text)
            {
                if (c >= '\u0400' && c <= '\u04FF')
                {
                    return true;
                }
            }

            return false;
        }

        private static (Regex, string) Entry(string russian, string english)
        {
            return (new Regex("^" + russian + "$", RegexOptions.Compiled), english);
        }
    }
}
