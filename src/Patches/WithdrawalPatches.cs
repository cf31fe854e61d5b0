using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus.Patches;

/// <summary>
/// During withdrawal the player walks, jumps and sprints less than normal (vanilla formulas, just scaled down).
/// Stamina refills slower too and drains a bit faster.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB))]
internal static class WithdrawalPatches
{
    private static bool _applied;
    private static float _savedSpeed;
    private static float _reducedSpeed;
    private static float _savedJump;
    private static float _reducedJump;

    /// <summary>
    /// This assumes Instance is set. It is only read after LethalDose.InWithdrawal has been
    /// checked.
    /// </summary>
    private static float Strength => Mathf.Clamp01(TZPConfig.Instance!.WithdrawalPercent.Value / 100f);

    /// <summary>
    /// Running last among prefixes means the values other prefixes have set are the ones that get
    /// scaled.
    /// </summary>
    [HarmonyPatch("Update")]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.Last)]
    private static void UpdatePrefix(PlayerControllerB __instance)
    {
        // This is cleared each frame, so the finalizer only restores values changed in this same
        // frame.
        _applied = false;
        if (!LethalDose.InWithdrawal || !PlayerPatches.IsLocal(__instance)) return;

        // At 15%, speed becomes 0.85 times and jump force sqrt(0.85), about 0.92 times, so jump
        // height is about 0.85 times.
        float strength = Strength;
        _savedSpeed = __instance.movementSpeed;
        _reducedSpeed = _savedSpeed * (1f - strength);
        __instance.movementSpeed = _reducedSpeed;

        _savedJump = __instance.jumpForce;
        // sqrt keeps jump height dependence similar to the speed reduction (height ~ force^2).
        _reducedJump = _savedJump * Mathf.Sqrt(1f - strength);
        __instance.jumpForce = _reducedJump;
        // fallValueUncapped grows with the jump force while jumping (a too high value softlocks the jump input in the vanilla Update), so keep it below the reduced force.
        if (__instance.fallValueUncapped > _reducedJump)
            __instance.fallValueUncapped = _reducedJump;

        _applied = true;
    }

    /// <summary>
    /// A finalizer also runs when Update throws, so the saved speed and jump force are always put
    /// back.
    /// </summary>
    [HarmonyPatch("Update")]
    [HarmonyFinalizer]
    private static void UpdateFinalizer(PlayerControllerB __instance)
    {
        if (!_applied) return;
        _applied = false;
        // Restore; if the game changed the value during the frame, keep that change on top of the saved value.
        __instance.movementSpeed = Mathf.Approximately(__instance.movementSpeed, _reducedSpeed)
            ? _savedSpeed : __instance.movementSpeed + (_savedSpeed - _reducedSpeed);
        __instance.jumpForce = Mathf.Approximately(__instance.jumpForce, _reducedJump)
            ? _savedJump : __instance.jumpForce + (_savedJump - _reducedJump);
    }

    private static float _staminaBefore = -1f;

    [HarmonyPatch("LateUpdate")]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.Last)]
    private static void LateUpdatePrefix(PlayerControllerB __instance)
    {
        // -1 means the postfix does nothing: not in withdrawal or not the local player.
        _staminaBefore = LethalDose.InWithdrawal && PlayerPatches.IsLocal(__instance) ? __instance.sprintMeter : -1f;
    }

    /// <summary>
    /// Running first among postfixes, while the prefix ran last, limits the measured change mostly
    /// to the game's own LateUpdate.
    /// </summary>
    [HarmonyPatch("LateUpdate")]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.First)]
    private static void LateUpdatePostfix(PlayerControllerB __instance)
    {
        if (_staminaBefore < 0f) return;
        float delta = __instance.sprintMeter - _staminaBefore;
        // At 15% strength, a refill of 0.01 becomes 0.0085. At 8% drain, a loss of 0.01 becomes
        // 0.0108, never going below zero.
        if (delta > 0f) // Refill only keeps part of what it gained.
            __instance.sprintMeter = _staminaBefore + delta * (1f - Strength);
        else if (delta < 0f)
            __instance.sprintMeter = Mathf.Max(0f, _staminaBefore + delta * (1f + Mathf.Max(0f, TZPConfig.Instance!.WithdrawalDrainPercent.Value) / 100f));
        _staminaBefore = -1f;
    }
}
