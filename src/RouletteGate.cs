using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RoR2;

namespace ItemRoulettePatcher
{
    /// <summary>
    /// Ties ItemRoulette's mechanics to the artifact choice: the patcher turns its
    /// DropSuppression and RouletteUI modules off when "Artifact of the Roulette" is not
    /// enabled and back on when it is.
    /// Modules expose no public API; everything goes through ItemRoulette's private
    /// ModuleManager list and the modules' public Initialize/Cleanup.
    /// </summary>
    internal static class RouletteGate
    {
        private static readonly string[] GatedModules = { "DropSuppression", "RouletteUI" };

        private static bool _active = true; // both modules are on by default
        private static bool _unsupported;
        private static int _unknownTicks;
        private const int UnknownTicksBeforeOff = 12; // Tick() runs at 4 Hz → ~3 s

        public static void Init()
        {
            // Checks at once on run start and on each lobby rule-book change instead of waiting
            // for the next 0.25 s tick.
            Run.onRunStartGlobal += _ => Tick();
            PreGameController.onPreGameControllerSetRuleBookGlobal += (_, __) => Tick();
        }

        /// <summary>
        /// True / false from the running game's or the lobby's rule book,
        /// null while no rule book is readable.
        /// </summary>
        public static bool? Desired
        {
            get
            {
                // When the artifact is not required, ItemRoulette is always wanted on.
                if (!PluginConfig.RequireArtifact.Value)
                {
                    return true;
                }

                // Without a registered artifact there is nothing to gate on: ItemRoulette stays on.
                ArtifactDef artifact = RouletteArtifact.Def;
                if (!artifact)
                {
                    return true;
                }

                RuleBook book = null;
                // A running game's rule book takes precedence over the lobby's.
                if (Run.instance)
                {
                    book = Run.instance.ruleBook;
                }
                else if (PreGameController.instance)
                {
                    book = PreGameController.instance.readOnlyRuleBook;
                }

                if (book == null)
                {
                    return null;
                }

                // True when any rule's current choice belongs to this artifact; every rule is
                // scanned.
                for (int ruleIndex = 0, ruleCount = RuleCatalog.ruleCount; ruleIndex < ruleCount; ruleIndex++)
                {
                    if (book.GetRuleChoice(ruleIndex).artifactIndex == artifact.artifactIndex)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public static void Tick()
        {
            // Once a lookup or a switch has failed, gating stops for good and ItemRoulette is left
            // as it is.
            if (_unsupported)
            {
                return;
            }

            bool? desired = Desired;
            if (desired == null)
            {
                // Rule book not readable right now: stay as we are, but if it stays unreadable
                // for a while, degrade to the safe (inactive) state.
                if (_active && ++_unknownTicks >= UnknownTicksBeforeOff)
                {
                    _unknownTicks = 0;
                    SetActive(false);
                }

                return;
            }

            // Any readable rule book restarts the count, so only an unbroken run of 12 unreadable
            // checks switches the modules off. Event-driven calls count too, so 3 s is an upper
            // bound.
            _unknownTicks = 0;
            if (desired.Value != _active)
            {
                SetActive(desired.Value);
            }
        }

        /// <summary>
        /// Called on plugin unload: never leave ItemRoulette switched off behind the patcher.
        /// </summary>
        public static void Release()
        {
            // Nothing to undo when gating is broken or the modules are already on.
            if (_unsupported || _active)
            {
                return;
            }

            // Checked first so that SetActive does not log an error or mark the gate unsupported
            // during unload.
            if (FindGatedModules() != null)
            {
                SetActive(true);
            }
        }

        private static void SetActive(bool active)
        {
            IList modules = FindGatedModules();
            if (modules == null)
            {
                _unsupported = true;
                Plugin.Log.LogError("Could not find ItemRoulette's DropSuppression/RouletteUI modules; the artifact " +
                                    "cannot gate it. ItemRoulette will stay always-on.");
                return;
            }

            try
            {
                if (active)
                {
                    // Initialize runs in list order (DropSuppression, then RouletteUI). Cleanup
                    // below runs in reverse, undoing them last-in, first-out.
                    foreach (object module in modules)
                    {
                        Invoke(module, "Initialize");
                    }
                }
                else
                {
                    for (int i = modules.Count - 1; i >= 0; i--)
                    {
                        Invoke(modules[i], "Cleanup");
                    }
                }

                // Updated only after every call succeeded; a throw leaves _active at its old
                // value.
                _active = active;
                Plugin.Log.LogInfo(active
                    ? "Roulette artifact enabled: ItemRoulette mechanics ON."
                    : "Roulette artifact not enabled: ItemRoulette mechanics OFF.");
            }
            catch (Exception ex)
            {
                _unsupported = true;
                Plugin.Log.LogError($"Failed to switch ItemRoulette {(active ? "on" : "off")}; gating disabled: {ex}");
            }
        }

        /// <summary>
        /// The two gated modules from ItemRoulette's private module list, or null unless
        /// both are present.
        /// </summary>
        private static IList FindGatedModules()
        {
            Type managerType = ItemRouletteBridge.FindType("ItemRoulette.Core.Modules.ModuleManager");
            FieldInfo listField = managerType == null ? null : AccessTools.Field(managerType, "_modules");
            if (!(listField?.GetValue(null) is IEnumerable all))
            {
                return null;
            }

            var byName = new Dictionary<string, object>();
            foreach (object module in all)
            {
                // Modules without a readable string Name are skipped; when two share a name, the
                // later one wins.
                string name = module.GetType().GetProperty("Name")?.GetValue(module) as string;
                if (name != null)
                {
                    byName[name] = module;
                }
            }

            var selected = new List<object>(GatedModules.Length);
            foreach (string name in GatedModules)
            {
                if (!byName.TryGetValue(name, out object module))
                {
                    return null; // ItemRoulette changed: never half-gate it
                }

                selected.Add(module);
            }

            return selected;
        }

        private static void Invoke(object module, string method)
        {
            // A module lacking the method is passed over without error.
            module.GetType()
                .GetMethod(method, BindingFlags.Public | BindingFlags.Instance)?
                .Invoke(module, null);
        }
    }
}
