using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus.Patches;

/// <summary>
/// During withdrawal paranoia rises faster while you're alone; inhaling TZP calms it.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB))]
internal static class ParanoiaPatches
{
    private static float _insanityBefore = -1f;

    // remember paranoia before the game's sanity update, so the postfix can scale the change it made
    [HarmonyPatch(nameof(PlayerControllerB.UpdateSanity)), HarmonyPrefix, HarmonyPriority(Priority.Last)]
    private static void UpdateSanityPrefix(PlayerControllerB __instance)
    {
        // -1 marks "not the local player" for the postfix, because paranoia is never negative.
        _insanityBefore = PlayerPatches.IsLocal(__instance) ? __instance.insanityLevel : -1f;
    }

    // faster rise in withdrawal (a drop near the crew is left alone), calmer while inhaling
    [HarmonyPatch(nameof(PlayerControllerB.UpdateSanity)), HarmonyPostfix, HarmonyPriority(Priority.First)]
    private static void UpdateSanityPostfix(PlayerControllerB __instance)
    {
        var cfg = TZPConfig.Instance;
        if (_insanityBefore < 0f || cfg == null) return;

        float change = __instance.insanityLevel - _insanityBefore;
        if (change > 0f && LethalDose.InWithdrawal)
            __instance.insanityLevel = Mathf.Min(__instance.maxInsanityLevel, _insanityBefore + change * cfg.WithdrawalParanoia.Value);
        if (TZPState.InhalingNow)
            __instance.insanityLevel = Mathf.Max(0f, __instance.insanityLevel - cfg.CalmPerSecond.Value * Time.deltaTime);

        _insanityBefore = -1f;
    }
}
