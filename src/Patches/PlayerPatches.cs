using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus.Patches;

[HarmonyPatch(typeof(PlayerControllerB))]
internal static class PlayerPatches
{
    /// <summary>
    /// Only the local player is affected. Remote players' health and movement come from their own
    /// clients.
    /// </summary>
    internal static bool IsLocal(PlayerControllerB player)
        => GameNetworkManager.Instance != null
        && player != null
        && player == GameNetworkManager.Instance.localPlayerController;

    [HarmonyPatch("Update"), HarmonyPostfix]
    private static void UpdatePostfix(PlayerControllerB __instance)
    {
        if (!IsLocal(__instance)) return;

        // Runs in the Update postfix, after the item Update patches have set the inhale flag for
        // this frame.
        TZPState.Tick(__instance, Time.deltaTime);
        StatusEffects.Tick(__instance);
        VanillaTint.Tick(__instance);
    }

    [HarmonyPatch(nameof(PlayerControllerB.DamagePlayer)), HarmonyPrefix, HarmonyPriority(Priority.Low)]
    private static void DamagePlayerPrefix(PlayerControllerB __instance, ref int damageNumber, CauseOfDeath causeOfDeath, bool fallDamage)
    {
        float reduction = TZPState.Reduction;
        if (reduction <= 0f || damageNumber <= 0 || !IsLocal(__instance)) return;
        // Fall damage is recognized by the flag or by Gravity as the cause of death, which covers
        // either way a fall can be reported.
        if ((fallDamage || causeOfDeath == CauseOfDeath.Gravity) && !TZPConfig.Instance.IncludeFallDamage.Value) return;

        // always at least 1 damage
        damageNumber = Mathf.Max(1, Mathf.RoundToInt(damageNumber * (1f - reduction)));
    }

    // heals arrive as negative damage: the other clients just take over the new health
    [HarmonyPatch("DamageOnOtherClients"), HarmonyPrefix]
    private static bool DamageOnOtherClientsPrefix(PlayerControllerB __instance, int damageNumber, int newHealthAmount)
    {
        if (damageNumber >= 0) return true;

        // Skips the game's damage handling on other clients, which would treat a negative amount
        // as damage.
        __instance.health = newHealthAmount;
        return false;
    }

    // the held TZP poses as a battery item while LateUpdate runs, so the battery meter shows its gas;
    // first and before Elad's HUD, so every later LateUpdate prefix sees it too
    [HarmonyPatch("LateUpdate"), HarmonyPrefix, HarmonyPriority(Priority.First)]
    [HarmonyBefore(EladsHudCompat.EladsHudGuid)]
    private static void LateUpdatePrefix(PlayerControllerB __instance)
    {
        RestoreBatteryDisplay();

        var cfg = TZPConfig.Instance;
        if (cfg == null || !cfg.ShowFuelAsBattery.Value || !IsLocal(__instance)) return;

        if (__instance.currentlyHeldObjectServer is not TetraChemicalItem tetra) return;
        if (tetra.itemProperties == null) return;

        Item item = tetra.itemProperties;
        // Items that already use a battery show their own charge, so they are left unchanged.
        if (item.requiresBattery) return;

        float fuel01 = Mathf.Clamp01(TZPItemPatches.Fuel(tetra));
        if (tetra.insertedBattery == null)
            tetra.insertedBattery = new Battery(fuel01 <= 0f, fuel01);
        else
        {
            // update in place
            tetra.insertedBattery.charge = fuel01;
            tetra.insertedBattery.empty = fuel01 <= 0f;
        }

        // make the item look like a battery item until LateUpdate is done
        _changedItem = item;
        _savedRequiresBattery = item.requiresBattery;
        _savedBatteryUsage = item.batteryUsage;
        _savedItemIsTrigger = item.itemIsTrigger;
        item.requiresBattery = true;
        // A batteryUsage of GasSeconds makes the meter's seconds-left display match the gas
        // remaining in a full tank.
        item.batteryUsage = cfg.GasSeconds.Value;
        item.itemIsTrigger = false;
    }

    // put the item back, also if LateUpdate throws
    [HarmonyPatch("LateUpdate"), HarmonyFinalizer]
    private static void LateUpdateFinalizer() => RestoreBatteryDisplay();

    /// <summary>
    /// Idempotent: it is called at the start of the prefix too, so a display change left over from
    /// an earlier frame is always undone.
    /// </summary>
    private static void RestoreBatteryDisplay()
    {
        if (_changedItem == null) return;

        _changedItem.requiresBattery = _savedRequiresBattery;
        _changedItem.batteryUsage = _savedBatteryUsage;
        _changedItem.itemIsTrigger = _savedItemIsTrigger;
        _changedItem = null;
    }

    private static Item _changedItem;
    private static bool _savedRequiresBattery;
    private static float _savedBatteryUsage;
    private static bool _savedItemIsTrigger;
}
