// Stand-in for the one call that the loader's own Harmony build has and the Lib.Harmony package lacks.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
