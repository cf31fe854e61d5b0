using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus.Patches;

[HarmonyPatch(typeof(TetraChemicalItem))]
internal static class TZPItemPatches
{
    internal const float SecondsPerTank = 38f;

    /// <summary>
    /// Field refs to private fields of the game item. A renamed field makes these throw when the
    /// class loads.
    /// </summary>
    internal static readonly AccessTools.FieldRef<TetraChemicalItem, bool> EmittingGas =
        AccessTools.FieldRefAccess<TetraChemicalItem, bool>("emittingGas");
    internal static readonly AccessTools.FieldRef<TetraChemicalItem, float> Fuel =
        AccessTools.FieldRefAccess<TetraChemicalItem, float>("fuel");

    private static float _fuelBefore;

    // remember the fuel before the game's Update, so the postfix can scale what it took
    [HarmonyPatch(nameof(TetraChemicalItem.Update)), HarmonyPrefix]
    private static void UpdatePrefix(TetraChemicalItem __instance) => _fuelBefore = Fuel(__instance);

    // mark an inhale while the local player's TZP emits gas and has fuel left
    [HarmonyPatch(nameof(TetraChemicalItem.Update)), HarmonyPostfix]
    private static void UpdatePostfix(TetraChemicalItem __instance)
    {
        var gnm = GameNetworkManager.Instance;
        if (gnm == null || gnm.localPlayerController == null) return;
        // Only the TZP that the local player is holding counts as an inhale.
        if (!__instance.isHeld || __instance.playerHeldBy != gnm.localPlayerController) return;

        // The game drains a full tank in SecondsPerTank; scaling its drop makes it last GasSeconds.
        float used = _fuelBefore - Fuel(__instance);
        if (EmittingGas(__instance) && used > 0f && TZPConfig.Instance != null)
            Fuel(__instance) = Mathf.Max(0f, _fuelBefore - used * SecondsPerTank / TZPConfig.Instance.GasSeconds.Value);

        if (EmittingGas(__instance) && Fuel(__instance) > 0f)
            TZPState.MarkInhaling();
    }
}
