/*
 * Runs TZPState.ResetAll as a Harmony postfix after each StartOfRound Awake.
 */
using HarmonyLib;

namespace TZPPlus.Patches;

[HarmonyPatch(typeof(StartOfRound))]
internal static class StartOfRoundPatches
{
    [HarmonyPatch("Awake"), HarmonyPostfix]
    private static void AwakePostfix()
    {
        TZPState.ResetAll();
    }
}
