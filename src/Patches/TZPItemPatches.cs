using GameNetcodeStuff;
using HarmonyLib;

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

    // mark an inhale while the local player's TZP emits gas and has fuel left
    [HarmonyPatch(nameof(TetraChemicalItem.Update)), HarmonyPostfix]
    private static void UpdatePostfix(TetraChemicalItem __instance)
    {
        var gnm = GameNetworkManager.Instance;
        if (gnm == null || gnm.localPlayerController == null) return;
        // Only the TZP that the local player is holding counts as an inhale.
        if (!__instance.isHeld || __instance.playerHeldBy != gnm.localPlayerController) return;

        if (EmittingGas(__instance) && Fuel(__instance) > 0f)
            TZPState.MarkInhaling();
    }
}
