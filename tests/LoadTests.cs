/*
 * Each test loads a cfg through World.Start and checks that values are read and clamped, that
 * gameplay settings are registered with ConfigManager under Plugin.GUID, that state is cleared by
 * death, loss of control or a new round, and that the terminal prices are set.
 */
using CSync.Lib;
using TZPPlus;
using Xunit;

namespace Tests;

public class LoadTests
{
    [Fact]
    public void Loading_reads_the_cfg_file_clamps_it_and_patches_the_game()
    {
        // 500 is clamped to 90. A heal of 7 per second for 1 s takes 50 HP to 57.
        var host = World.Start("[General]", "Heal per second = 7", "Max damage reduction % = 500");

        Assert.Equal(7f, TZPConfig.Instance!.HealPerSecond.Value);
        Assert.Equal(90f, TZPConfig.Instance.MaxReductionPercent.Value);
        // The heal setting points to the gas setting by its name in the file.
        Assert.Contains("see \"Seconds of gas per TZP\"", TZPConfig.Instance.HealPerSecond.Entry.Description.Description);
        host.Player.health = 50;
        host.Inhale(1f);
        Assert.Equal(57, host.Player.health);
    }

    [Fact]
    public void Gameplay_settings_are_registered_for_syncing_and_display_settings_are_read_locally()
    {
        World.Start("[Display UI]", "Effect display = Text");
        Assert.Same(TZPConfig.Instance, ConfigManager.Registered[Plugin.GUID]);
        Assert.Equal(EffectDisplay.Text, TZPConfig.Instance!.DisplayMode.Value);
    }

    [Fact]
    public void Death_loss_of_control_and_a_new_round_clear_the_buff_and_the_dose()
    {
        var host = World.Start("[Lethal Dose]", "Enable Lethal Dose = true", "Seconds of inhaling for Lethal Dose = 1");
        // Lethal Dose triggers after 1 s of inhaling. Killing the player clears both it and the
        // reduction by the next frame.
        host.Tzp.ItemActivate(true);
        host.Run(1.1f);
        Assert.True(TZPState.Reduction > 0f && LethalDose.Active);
        host.Player.KillPlayer();
        host.Frame();
        Assert.True(TZPState.Reduction == 0f && !LethalDose.Active);

        host.Round();
        host.Tzp.ItemActivate(true);
        host.Run(1.1f);
        // The item stays activated, so once control returns, 1.1 s more sets both again. Merely
        // adding a StartOfRound component then clears them, with no frame run.
        host.Player.isPlayerControlled = false;
        host.Frame();
        Assert.True(TZPState.Reduction == 0f && !LethalDose.Active);
        host.Player.isPlayerControlled = true;

        host.Run(1.1f);
        Assert.True(TZPState.Reduction > 0f && LethalDose.Active);
        new UnityEngine.GameObject("StartOfRound").AddComponent<StartOfRound>();
        Assert.True(TZPState.Reduction == 0f && !LethalDose.Active);
    }

    [Fact]
    public void The_store_sells_the_TZP_at_the_store_price_and_other_items_at_theirs()
    {
        var host = World.Start("[General]", "Store price = 200");
        host.StartTerminal();
        // 200 replaces only the TZP's price. The other buyable keeps its 15, and the TZP's default
        // price is 120.
        Assert.Equal(new[] { 200, 15 }, host.Terminal.buyableItemsList.Select(i => i.creditsWorth));

        host = World.Start();
        host.StartTerminal();
        Assert.Equal(new[] { 120, 15 }, host.Terminal.buyableItemsList.Select(i => i.creditsWorth));
    }
}
