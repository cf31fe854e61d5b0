/*
 * These tests cover the CustomHUD status row and bars and the Frailty injury list. Conditions are
 * added straight into host.Conditions, and entries in StatusApi.Row are read by key, value, icon
 * and frame alpha.
 */
using CustomHUD;
using Frailty.Manager;
using TZPPlus;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>The other HUD mod's status row and bars, and Frailty's injuries and icon column.</summary>
public class OtherModsTests
{
    [Fact]
    public void With_the_other_HUDs_status_row_the_icons_go_there_and_the_vanilla_row_hides()
    {
        var host = World.Start("[Display UI]", "Show vanilla TZP effects = true");
        host.Inhale(5f);
        // Buff frames have alpha 0.5 and debuff frames 0.22. While entries go to StatusApi.Row,
        // the vanilla row stays hidden or is never created.
        Assert.Equal(new[] { "TZPPlus.DamageReduction", "TZPPlus.Rush", "TZPPlus.Slippery", "TZPPlus.Dizzy", "TZPPlus.Overdose" }, StatusApi.Row.Select(e => e.Key));
        var reduction = StatusApi.Row[0];
        Assert.True(reduction.IsBuff);
        Assert.Equal("10%", reduction.Value);
        Assert.Same(Icons.Reduction, reduction.Icon);
        Assert.Equal(0.5f, reduction.Frame.a);
        Assert.Equal(0.22f, StatusApi.Row[2].Frame.a);
        Assert.Equal(Color.white, StatusApi.Row[2].ValueColor);
        Assert.False(host.Hud.HUDContainer.transform.Find("TZPPlus_StatusRow")?.gameObject.activeSelf ?? false);
    }

    [Fact]
    public void The_vanilla_row_starts_past_Frailtys_shown_icons()
    {
        var host = World.Start();
        StatusApi.Available = false;
        host.Conditions!.conditions.Add(new Condition { type = ConditionType.BrokenLeg, duration = 30f });
        host.Conditions.conditions.Add(new Condition { type = ConditionType.Bleeding, duration = 30f });
        host.Inhale(5f);
        var row = (RectTransform)host.Hud.HUDContainer.transform.Find("TZPPlus_StatusRow");
        // The two Frailty icons shown push the row's start right by two slot widths, 2 × 38.38.
        Assert.Equal(15.85f + 2 * 38.38f, row.anchoredPosition.x, 3);
    }

    [Fact]
    public void The_other_HUDs_bars_fade_toward_the_reduction_color_and_the_health_bar_stays_visible()
    {
        var host = World.Start("[General]", "Max damage reduction % = 20");
        // 10.5 s at the default gain passes the 20% cap, so the share is full and both bars are
        // fully BuffColor. The health group's alpha stays at 1.
        host.Inhale(10.5f);
        host.Run(1f);
        var hud = host.EladHud!;
        Assert.Equal(BuffHud.BuffColor, hud.healthBar.color);
        Assert.Equal(1f, hud.healthGroup.alpha);
        Assert.Equal(BuffHud.BuffColor, hud.staminaBar.color);
    }

    [Fact]
    public void The_other_HUDs_stamina_bar_turns_red_in_withdrawal()
    {
        var host = World.StartInWithdrawal();
        host.Run(1f);
        Assert.Equal(StatusEffects.WithdrawalRed, host.EladHud!.staminaBar.color);
    }

    [Fact]
    public void Inhaling_makes_broken_and_fractured_limbs_count_down_faster_and_leaves_other_conditions()
    {
        var host = World.Start("[Compatible]", "Enable Frailty compatibility = true");
        var conditions = new[] { ConditionType.BrokenLeg, ConditionType.FracturedArm, ConditionType.Bleeding }
            .Select(type => new Condition { type = type, duration = 30f }).ToList();
        host.Conditions!.conditions.AddRange(conditions);
        host.Inhale(1f);
        // With compatibility on, broken and fractured limbs lose 10 s per second, going from 30 to
        // 20, while Bleeding loses only 1.
        Assert.Equal(new[] { 20f, 20f, 29f }, conditions.Select(c => MathF.Round(c.duration, 1)));

        host = World.Start();
        host.Conditions!.conditions.Add(conditions[0]);
        host.Inhale(1f);
        // Without the compatibility setting, the same broken leg, already at 20, loses only 1 s.
        Assert.Equal(19f, conditions[0].duration, 1);
    }

    [Fact]
    public void Withdrawal_counts_down_faster_while_calmed_by_sedatives()
    {
        var host = World.StartInWithdrawal();
        var left = LethalDose.WithdrawalLeft;
        host.Conditions!.conditions.Add(new Condition { type = ConditionType.Calm, duration = 10f });
        host.Run(2f);
        // With Calm present, 2 s removes 4 s of withdrawal. Once Calm is cleared, 2 s removes only
        // 2.
        Assert.Equal(left - 4f, LethalDose.WithdrawalLeft, 1);

        host.Conditions.conditions.Clear();
        host.Run(2f);
        Assert.Equal(left - 6f, LethalDose.WithdrawalLeft, 1);
    }
}
