/*
 * Each test builds a fresh simulated game with World.Start, passing optional cfg lines as a
 * section header followed by key = value entries. It then advances time with Frame, Run or Inhale,
 * and reads the effects from the static TZPState, from TZPItemPatches.Fuel and from the local
 * Player, its networked Copy and the Hud. Several tests restart the world partway through to check
 * the same effect with one setting switched off.
 */
using TZPPlus;
using TZPPlus.Patches;
using Xunit;

namespace Tests;

/// <summary>Inhaling, healing, damage reduction and the gas in the battery meter.</summary>
public class CoreTests
{
    [Fact]
    public void Only_the_local_players_held_TZP_with_gas_left_counts_as_inhaling()
    {
        // TZPState.InhalingNow needs all three conditions: the item is activated, it is held by
        // host.Player rather than by the Copy, and its fuel is above 0. Each block below breaks
        // exactly one of them.
        var host = World.Start();
        host.Tzp.ItemActivate(true);
        host.Frame();
        Assert.True(TZPState.InhalingNow);

        host.Tzp.playerHeldBy = host.Copy;
        host.Frame();
        Assert.False(TZPState.InhalingNow);

        host.Tzp.playerHeldBy = host.Player;
        TZPItemPatches.Fuel(host.Tzp) = 0f;
        host.Frame();
        Assert.False(TZPState.InhalingNow);
    }

    [Fact]
    public void Inhaling_heals_shows_it_on_the_HUD_and_ends_a_critical_injury_at_10_HP()
    {
        var host = World.Start();
        // 95 damage from 100 leaves 5 HP, which sets criticallyInjured. At the default rate, 1.1 s
        // of inhaling adds 5 HP, bringing the player to exactly 10 and clearing the flag.
        host.Player.DamagePlayer(95);
        Assert.True(host.Player.criticallyInjured);

        host.Inhale(1.1f);
        Assert.Equal(10, host.Player.health);
        Assert.Equal(10, host.Hud.healthShown);
        Assert.False(host.Player.criticallyInjured);
    }

    [Fact]
    public void Healing_stops_at_100_and_is_off_with_its_switch()
    {
        var host = World.Start();
        // 98 HP plus two seconds of healing would pass 100, so the test checks the clamp at 100.
        host.Player.health = 98;
        host.Inhale(2f);
        Assert.Equal(100, host.Player.health);

        host = World.Start("[General]", "Enable healing = false");
        host.Player.health = 50;
        host.Inhale(2f);
        Assert.Equal(50, host.Player.health);
    }

    [Fact]
    public void Heals_are_sent_at_most_every_half_second_and_at_once_when_inhaling_stops()
    {
        var host = World.Start();
        host.Player.DamagePlayer(50);
        host.Run(0.5f);
        host.Tzp.ItemActivate(true);
        host.Run(0.45f);
        // The local player already shows 52, while the Copy still holds 51 from the last send
        // inside the half-second window. Stopping the inhale at 67 pushes 52 within one frame.
        Assert.Equal(52, host.Player.health);
        Assert.Equal(51, host.Copy.health);

        host.Tzp.ItemActivate(false, false);
        host.Frame();
        Assert.Equal(52, host.Copy.health);
    }

    [Fact]
    public void The_other_client_takes_over_the_healed_health_and_handles_damage_itself()
    {
        var host = World.Start();
        host.Player.DamagePlayer(50);
        Assert.Equal(50, host.Copy.health);

        // Setting the Copy to 30 makes it diverge. After healing, the Copy holds the host's 55,
        // not 30 plus the heal, which shows it takes the sent value.
        host.Copy.health = 30;
        host.Inhale(1.1f);
        host.Frame();
        Assert.Equal(55, host.Player.health);
        Assert.Equal(55, host.Copy.health);
    }

    [Fact]
    public void Reduction_builds_up_while_inhaling_holds_through_the_grace_then_decays()
    {
        var host = World.Start();
        // At the default gain, 10 s of inhaling gives about 0.2. The value holds for 9.9 s after
        // inhaling stops, then after 5 more seconds it has decayed to about 0.1.
        host.Inhale(10f);
        Assert.InRange(TZPState.Reduction, 0.199f, 0.2f);
        host.Run(9.9f);
        Assert.InRange(TZPState.Reduction, 0.199f, 0.2f);
        host.Run(5f);
        Assert.InRange(TZPState.Reduction, 0.09f, 0.11f);
    }

    [Fact]
    public void A_puff_shorter_than_the_minimum_does_not_stack_a_held_buff()
    {
        var host = World.Start();
        host.Inhale(5f);
        var held = TZPState.Reduction;
        host.Run(1f);
        // A 2 s puff leaves the held value exactly unchanged. A 4 s puff adds only about 0.03.
        host.Inhale(2f);
        Assert.Equal(held, TZPState.Reduction);

        host.Run(1f);
        host.Inhale(4f);
        Assert.InRange(TZPState.Reduction - held, 0.029f, 0.031f);
    }

    [Fact]
    public void Reduction_stops_at_its_cap_and_is_off_with_its_switch()
    {
        // 8 s of inhaling would pass 10%, so the value stops at the cap of 0.1.
        var host = World.Start("[General]", "Max damage reduction % = 10");
        host.Inhale(8f);
        Assert.Equal(0.1f, TZPState.Reduction, 5);

        host = World.Start("[General]", "Enable damage reduction = false");
        host.Inhale(8f);
        Assert.Equal(0f, TZPState.Reduction);
    }

    [Fact]
    public void Damage_is_cut_by_the_reduction_but_never_below_1()
    {
        // At 50% per second, 2 s would reach 100%, but the cap holds it at 90%. 50 damage times
        // 0.1 is 5, leaving 95 HP. 1 damage times 0.1 is 0.1, which is raised to 1, leaving 94 HP.
        var host = World.Start("[General]", "Max damage reduction % = 90", "Reduction gained per second % = 50");
        host.Inhale(2f);
        host.Player.DamagePlayer(50);
        Assert.Equal(95, host.Player.health);
        host.Player.DamagePlayer(1);
        Assert.Equal(94, host.Player.health);
    }

    [Fact]
    public void Fall_damage_is_cut_only_with_its_setting_and_other_players_take_full_damage()
    {
        var host = World.Start("[General]", "Max damage reduction % = 90", "Reduction gained per second % = 50");
        host.Inhale(2f);
        host.Player.DamagePlayer(50, CauseOfDeath.Gravity, fallDamage: true);
        Assert.Equal(95, host.Player.health);
        // The Copy mirrors the local 95 HP and then takes the full 50, ending at 45.
        host.Copy.DamagePlayer(50);
        Assert.Equal(45, host.Copy.health);

        host = World.Start("[General]", "Max damage reduction % = 90", "Reduction gained per second % = 50", "Include fall damage = false");
        host.Inhale(2f);
        // With the fall setting off, either the fallDamage flag or CauseOfDeath.Gravity alone is
        // enough to get full damage: 100 becomes 50, then 0.
        host.Player.DamagePlayer(50, fallDamage: true);
        Assert.Equal(50, host.Player.health);
        host.Player.DamagePlayer(50, CauseOfDeath.Gravity);
        Assert.Equal(0, host.Player.health);
    }

    [Fact]
    public void The_held_TZPs_gas_shows_in_the_battery_meter_while_LateUpdate_runs()
    {
        var host = World.Start();
        // With the default gas, 19 s is half a TZP, so the meter shows 0.5 fill and 19 seconds
        // left. The item is also changed so that it needs no battery.
        host.Inhale(19f);
        Assert.Equal(0.5f, host.Hud.batteryMeter.fillAmount, 2);
        Assert.Equal(19f, host.Hud.batterySecondsLeft, 1);
        Assert.False(host.Tzp.itemProperties.requiresBattery);
        Assert.Equal(0f, host.Tzp.itemProperties.batteryUsage);

        host = World.Start("[Display UI]", "Show TZP gas as battery = false");
        Assert.False(host.Hud.batteryMeter.gameObject.activeSelf);
    }

    [Fact]
    public void A_full_TZP_lasts_the_set_seconds_of_gas_and_the_battery_meter_counts_them()
    {
        // With 76 s of gas, each 19 s inhale uses 0.25 of the fuel, leaving 57 s. With the default
        // setting, 37.9 s still leaves some gas and 0.2 s more empties it.
        var host = World.Start("[General]", "Seconds of gas per TZP = 76");
        host.Inhale(19f);
        Assert.Equal(0.75f, TZPItemPatches.Fuel(host.Tzp), 3);
        Assert.Equal(57f, host.Hud.batterySecondsLeft, 1);
        host.Inhale(19f);
        Assert.Equal(0.5f, TZPItemPatches.Fuel(host.Tzp), 3);

        host = World.Start();
        host.Inhale(37.9f);
        Assert.True(TZPItemPatches.Fuel(host.Tzp) > 0f);
        host.Inhale(0.2f);
        Assert.Equal(0f, TZPItemPatches.Fuel(host.Tzp));
    }
}
