using HarmonyLib;

namespace TZPPlus.Patches;

[HarmonyPatch(typeof(Terminal))]
internal static class TerminalPatches
{
    // the store sells the TZP at the configured price; store sales still apply on top of it
    [HarmonyPatch(nameof(Terminal.Start)), HarmonyPostfix]
    private static void StartPostfix(Terminal __instance)
    {
        var cfg = TZPConfig.Instance;
        if (cfg == null) return;

        // The TZP's store entry is the item whose prefab is a TZP.
        foreach (var item in __instance.buyableItemsList)
            if (item.spawnPrefab.GetComponent<TetraChemicalItem>() != null)
                item.creditsWorth = cfg.StorePrice.Value;
    }
}
