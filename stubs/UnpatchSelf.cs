// Stand-in for HarmonyX's UnpatchSelf, which Lib.Harmony lacks: removes every patch this instance
// made. Compiled into the plug-in.
namespace HarmonyLib
{
    internal static class HarmonyUnpatchSelf
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
