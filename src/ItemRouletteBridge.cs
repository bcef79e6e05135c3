using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using RoR2;

namespace ItemRoulettePatcher
{
    /// <summary>
    /// Reflection access to ItemRoulette's internals (it ships no public API). Every lookup
    /// logs when a type or member is missing so an unsupported ItemRoulette version degrades
    /// to "feature disabled" instead of exceptions.
    /// </summary>
    internal static class ItemRouletteBridge
    {
        /// <summary>
        /// Must match ItemRoulette's BepInPlugin GUID. It is used both to look the plugin up and as
        /// the hard dependency declared on Plugin.
        /// </summary>
        public const string PluginGuid = "com.user.itemroulette";

        /// <summary>ItemRoulette version these patches were written against.</summary>
        public const string TestedVersion = "1.4.4";

        private static Assembly _assembly;
        private static PropertyInfo _isRussianProperty; // resolved once; Localization is static

        public static bool Init()
        {
            // A listed plugin without a live instance also counts as absent, because every later
            // lookup needs its assembly.
            if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out PluginInfo info) || info.Instance == null)
            {
                return false;
            }

            _assembly = info.Instance.GetType().Assembly;
            string version = info.Metadata.Version.ToString();
            // A version mismatch only warns; each lookup below reports its own missing targets.
            if (version != TestedVersion)
            {
                Plugin.Log.LogWarning($"ItemRoulette {version} is installed but these patches were written against {TestedVersion}. " +
                                      "Each patch checks that its target still exists and is skipped (with a warning) if not.");
            }

            return true;
        }

        /// <summary>Resolves an ItemRoulette type by full name, or null (logged).</summary>
        public static Type FindType(string fullName)
        {
            Type type = _assembly?.GetType(fullName, throwOnError: false);
            if (type == null)
            {
                Plugin.Log.LogWarning("ItemRoulette type not found: " + fullName);
            }

            return type;
        }

        /// <summary>Resolves a (possibly private) method, or null (logged).</summary>
        public static MethodBase FindMethod(string typeName, string methodName, Type[] parameterTypes = null)
        {
            Type type = FindType(typeName);
            if (type == null)
            {
                return null;
            }

            try
            {
                // Without parameter types, an overloaded name throws AmbiguousMatchException,
                // which is turned into null below.
                MethodInfo method = parameterTypes == null
                    ? AccessTools.Method(type, methodName)
                    : AccessTools.Method(type, methodName, parameterTypes);
                if (method == null)
                {
                    Plugin.Log.LogWarning($"ItemRoulette method not found: {typeName}.{methodName}");
                }

                return method;
            }
            catch (AmbiguousMatchException)
            {
                Plugin.Log.LogWarning($"ItemRoulette method is overloaded, parameter types required: {typeName}.{methodName}");
                return null;
            }
        }

        /// <summary>
        /// Reads ItemRoulette's Localization.IsRussian, with a fallback to the game's current language.
        /// </summary>
        public static bool IsRussian()
        {
            try
            {
                // Cached only once found; while the type is missing, each call looks it up again.
                if (_isRussianProperty == null)
                {
                    _isRussianProperty = AccessTools.Property(FindType("ItemRoulette.Core.Localization"), "IsRussian");
                }

                if (_isRussianProperty != null)
                {
                    return (bool)_isRussianProperty.GetValue(null);
                }
            }
            catch (Exception)
            {
            }

            // Reached when the property is absent or reading it threw. Matches names such as "ru"
            // in any letter case; a null language name counts as not Russian.
            string game = Language.currentLanguageName;
            return game != null && game.StartsWith("ru", StringComparison.OrdinalIgnoreCase);
        }
    }
}
