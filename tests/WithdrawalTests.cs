/*
 * These tests check Lethal Dose and withdrawal through TZPLevels, LethalDose, the concussion
 * Volume, movement, stamina, the sprint meter color and insanity. World.StartInWithdrawal begins a
 * test already in withdrawal.
 */
using TZPPlus;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Tests;

/// <summary>The Lethal Dose, withdrawal and the sprint meter's tint.</summary>
public class WithdrawalTests
{
    [Fact]
    public void A_Lethal_Dose_concusses_until_Rush_wears_off_then_withdrawal_counts_down_faster_while_inhaling()
    {
        // Without the setting, 21 s of inhaling never triggers Lethal Dose.
        var host = World.Start();
        host.Inhale(21f);
        Assert.False(LethalDose.Active);

        host = World.Start("[Lethal Dose]", "Enable Lethal Dose = true", "Seconds of inhaling for Lethal Dose = 5", "Withdrawal seconds = 30");
        // Inhaling time adds up across puffs: 4.9 s does not reach the 5 s threshold, but 0.2 s
        // more does. After 2 s, the concussion Volume is at nearly full weight.
        host.Inhale(4.9f);
        Assert.False(LethalDose.Active);
        host.Inhale(0.2f);
        Assert.True(LethalDose.Active);
        host.Run(2f);
        var concussion = UnityEngine.Object.FindObjectOfType<Volume>()!;
        Assert.InRange(concussion.weight, 0.95f, 1f);

        while (TZPLevels.IsRush(host.Player.drunkness)) host.Frame();
        // One frame after Rush ends, Lethal Dose ends and withdrawal starts at its full 30 s.
        // Later, 1 s of inhaling removes about 15 s of it.
        host.Frame();
        Assert.False(LethalDose.Active);
        Assert.InRange(LethalDose.WithdrawalLeft, 29.9f, 30f);
        host.Run(5f);
        Assert.Equal(0f, concussion.weight);
        host.Inhale(1f);
        Assert.InRange(LethalDose.WithdrawalLeft, 14.8f, 15f);
    }

    [Fact]
    public void Withdrawal_cuts_speed_and_jump_inside_Update_only_and_slows_stamina_refill_and_speeds_its_drain()
    {
        var host = World.StartInWithdrawal();
        host.Frame();
        // Speed is scaled by 0.85 and jump force by √0.85 only in the per-frame values. The base
        // fields stay the same.
        Assert.Equal(4.6f * 0.85f, host.Player.speedThisFrame, 4);
        Assert.Equal(13f * Mathf.Sqrt(0.85f), host.Player.jumpForceThisFrame, 4);
        Assert.Equal(4.6f, host.Player.movementSpeed);
        Assert.Equal(13f, host.Player.jumpForce);

        host.Player.sprintMeter = 0.5f;
        host.Run(1f);
        // The meter refills 0.85/8 in a second of rest. A second of sprinting then drains 1.08/11.
        Assert.Equal(0.5f + 0.85f / 8f, host.Player.sprintMeter, 3);
        host.Sprint(1f);
        Assert.Equal(0.5f + 0.85f / 8f - 1.08f / 11f, host.Player.sprintMeter, 3);
    }

    [Fact]
    public void The_sprint_meter_fades_toward_the_reduction_color_by_the_share_of_the_cap()
    {
        var host = World.Start();
        host.Inhale(10f);
        host.Run(1f);
        // With the default cap of 0.4, the meter is blended from white by the share Reduction/0.4.
        Assert.Equal(Color.Lerp(Color.white, BuffHud.BuffColor, TZPState.Reduction / 0.4f), host.Player.sprintMeterUI.color);
    }

    [Fact]
    public void The_sprint_meter_turns_red_in_withdrawal_then_back_to_its_own_color()
    {
        var host = World.StartInWithdrawal();
        host.Run(1f);
        Assert.Equal(StatusEffects.WithdrawalRed, host.Player.sprintMeterUI.color);
        while (LethalDose.InWithdrawal) host.Frame();
        host.Run(3f);
        Assert.Equal(Color.white, host.Player.sprintMeterUI.color);
    }

    [Fact]
    public void Paranoia_rises_faster_alone_in_withdrawal_and_drops_near_the_crew_as_before()
    {
        var host = World.Start();
        host.Player.insanityLevel = 10f;
        // Alone, insanity rises 1 per second, or 1.5 in withdrawal: 10 becomes 14 or 16. One
        // second not alone then drops it by 3.
        host.Alone(4f);
        Assert.Equal(14f, host.Player.insanityLevel, 2);

        host = World.StartInWithdrawal();
        host.Player.insanityLevel = 10f;
        host.Alone(4f);
        Assert.Equal(16f, host.Player.insanityLevel, 2);
        host.Run(1f);
        Assert.Equal(13f, host.Player.insanityLevel, 2);
    }

    [Fact]
    public void Inhaling_calms_paranoia_unless_the_calm_is_0()
    {
        var host = World.Start();
        host.Player.insanityLevel = 20f;
        host.Player.isPlayerAlone = true;
        host.Inhale(2f);
        host.Player.isPlayerAlone = false;
        // Two seconds alone while inhaling go from 20 to about 18 with calm, or to 22 when calm is
        // 0.
        Assert.InRange(host.Player.insanityLevel, 18f, 18.05f);

        host = World.Start("[General]", "TZP calm per second = 0");
        host.Player.insanityLevel = 20f;
        host.Player.isPlayerAlone = true;
        host.Inhale(2f);
        host.Player.isPlayerAlone = false;
        Assert.Equal(22f, host.Player.insanityLevel, 2);
    }
}
