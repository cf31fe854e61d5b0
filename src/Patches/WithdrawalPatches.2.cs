using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus.Patches;

[HarmonyPatch(typeof(PlayerControllerB))]
internal static class WithdrawalPatches
{
    private static bool _applied;
    private static float _savedSpeed;
    private static float _reducedSpeed;
    private static float _savedJump;
    private static float _reducedJump;

    /// <summary>
    /// Clamped so that 1 - str never goes negative, which keeps the Sqrt in UpdatePrefix defined.
    /// </summary>
    private static float Strength => Mathf.Clamp01(TZPConfig.Instance.WithdrawalPercent.Value / 100f);

    // slow the movement values for this frame only
    [HarmonyPatch("Update"), HarmonyPrefix, HarmonyPriority(Priority.Last)]
    private static void UpdatePrefix(PlayerControllerB __instance)
    {
        // Cleared first, so the finalizer only restores values this frame actually changed.
        _applied = false;
        if (!LethalDose.InWithdrawal || !PlayerPatches.IsLocal(__instance)) return;

        float str = Strength;
        _savedSpeed = __instance.movementSpeed;
        _reducedSpeed = _savedSpeed * (1f - str);
        __instance.movementSpeed = _reducedSpeed;

        _savedJump = __instance.jumpForce;
        // Jump height grows with the square of the force, so Sqrt makes the height fall by str. At
        // 15 %, the force is multiplied by about 0.922 and the height by 0.85.
        _reducedJump = _savedJump * Mathf.Sqrt(1f - str);
        __instance.jumpForce = _reducedJump;
        // Keeps an ongoing upward jump from going beyond the reduced jump force.
        if (__instance.fallValueUncapped > _reducedJump)
            __instance.fallValueUncapped = _reducedJump;

        _applied = true;
    }

    // restore the vanilla values after Update, keeping any change the game made meanwhile
    [HarmonyPatch("Update"), HarmonyFinalizer]
    private static void UpdateFinalizer(PlayerControllerB __instance)
    {
        if (!_applied) return;
        _applied = false;

        // If the game changed the value during Update, that change is kept and only the withdrawal
        // cut is added back.
        __instance.movementSpeed = Mathf.Approximately(__instance.movementSpeed, _reducedSpeed)
            ? _savedSpeed : __instance.movementSpeed + (_savedSpeed - _reducedSpeed);
        __instance.jumpForce = Mathf.Approximately(__instance.jumpForce, _reducedJump)
            ? _savedJump : __instance.jumpForce + (_savedJump - _reducedJump);
    }

    // remember the sprint meter before LateUpdate, so the postfix can scale the change it made
    [HarmonyPatch("LateUpdate"), HarmonyPrefix, HarmonyPriority(Priority.Last)]
    private static void LateUpdatePrefix(PlayerControllerB __instance)
    {
        // -1 marks "not in withdrawal" for the postfix, because a real sprint meter value is never
        // negative.
        _staminaBefore = LethalDose.InWithdrawal && PlayerPatches.IsLocal(__instance)
            ? __instance.sprintMeter : -1f;
    }

    // slower refill, faster drain
    [HarmonyPatch("LateUpdate"), HarmonyPostfix, HarmonyPriority(Priority.First)]
    private static void LateUpdatePostfix(PlayerControllerB __instance)
    {
        if (_staminaBefore < 0f) return;

        float change = __instance.sprintMeter - _staminaBefore;
        if (change > 0f)
        {
            // Refill is scaled down. At 15 %, a gain of 0.1 becomes 0.085.
            __instance.sprintMeter = _staminaBefore + change * (1f - Strength);
        }
        else if (change < 0f)
        {
            float extra = Mathf.Max(0f, TZPConfig.Instance.WithdrawalDrainPercent.Value) / 100f;
            // Drain is scaled up and floored at 0. At 8 %, a loss of 0.1 becomes 0.108.
            __instance.sprintMeter = Mathf.Max(0f, _staminaBefore + change * (1f + extra));
        }

        _staminaBefore = -1f;
    }

    private static float _staminaBefore = -1f;
}
