/*
 * These tests check each way the effects are shown: a text label under the HUD canvas, an icon row
 * under the HUD container, or the other HUD mod's StatusApi.Row. StatusApi.Available = false
 * forces the fallback row. Display objects are looked up by name and may not exist yet, so the
 * helpers return null.
 */
using TMPro;
using TZPPlus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using StatusApi = CustomHUD.StatusApi;

namespace Tests;

/// <summary>The effects on the HUD: text lines, the icon row by the vanilla HUD, off, and the stage countdowns.</summary>
public class EffectsTests
{
    private static TextMeshProUGUI? Label(Example.Host host) => host.Canvas.transform.Find("TZPPlus_ReductionText")?.GetComponent<TextMeshProUGUI>();

    private static RectTransform? Row(Example.Host host) => (RectTransform?)host.Hud.HUDContainer.transform.Find("TZPPlus_StatusRow");

    [Fact]
    public void Text_display_lists_the_effects_buffs_first_with_the_reduction_in_its_color()
    {
        // 5 s at the default gain gives 10%. Damage Reduction comes first, then Rush, then the
        // vanilla effects, with Overdose last.
        var host = World.Start("[Display UI]", "Effect display = Text", "Show vanilla TZP effects = true", "Reduction color = #00FF00");
        host.Inhale(5f);
        var lines = Label(host)!.text.Split('\n');
        Assert.Equal(5, lines.Length);
        Assert.Equal("<color=#00FF00>Damage Reduction</color>  <alpha=#FF>10%<alpha=#FF>", lines[0]);
        Assert.StartsWith("<color=#FFB81C>TZP Rush</color>", lines[1]);
        Assert.StartsWith("<color=#FF597D>Overdose</color>", lines[4]);
        Assert.Contains("Slippery, Dizzy, Overdose (debuffs)", TZPConfig.Instance!.ShowVanillaEffects.Description.Description);
        Assert.True(Label(host)!.enabled);
        Assert.Empty(StatusApi.Row);
    }

    [Fact]
    public void An_unreadable_reduction_color_falls_back_to_gold()
    {
        // "gold" is not a hex color, so the label falls back to #FFC233.
        var host = World.Start("[Display UI]", "Effect display = Text", "Reduction color = gold");
        host.Inhale(5f);
        Assert.StartsWith("<color=#FFC233>Damage Reduction</color>", Label(host)!.text);
    }

    [Fact]
    public void Without_the_other_HUDs_status_row_icons_go_to_a_row_by_the_vanilla_HUD()
    {
        var host = World.Start("[Display UI]", "Show vanilla TZP effects = true", "Icon row X offset = 10", "Icon row Y offset = -5",
            "Icon row size = 1.5", "Buff icon numbers in buff color = true");
        StatusApi.Available = false;
        host.Inhale(5f);

        var row = Row(host)!;
        Assert.True(row.gameObject.activeSelf);
        // The row's default anchor of (15.85, 23.4) is moved by the offsets. Each slot is 38.38
        // wide, which is why the second slot sits at that x.
        Assert.Equal(15.85f + 10f, row.anchoredPosition.x, 3);
        Assert.Equal(23.4f - 5f, row.anchoredPosition.y, 3);
        Assert.Equal(1.5f, row.localScale.x);
        var slots = row.Cast<Transform>().Where(t => t.gameObject.activeSelf).OrderBy(t => ((RectTransform)t).anchoredPosition.x).ToList();
        Assert.Equal(new[] { "TZPPlus.DamageReduction", "TZPPlus.Rush", "TZPPlus.Slippery", "TZPPlus.Dizzy", "TZPPlus.Overdose" }, slots.Select(t => t.name));
        Assert.Equal(38.38f, ((RectTransform)slots[1]).anchoredPosition.x, 3);
        Assert.Same(Icons.Reduction, slots[0].Find("Frame").Find("Icon").GetComponent<Image>().sprite);
        Assert.NotNull(Icons.Reduction);
        var value = slots[0].Find("Value").GetComponent<TextMeshProUGUI>();
        Assert.Equal("10%", value.text);
        // Only buff numbers take BuffColor. Slippery, in slot 2, is a debuff, so its number stays
        // white.
        Assert.Equal(BuffHud.BuffColor, value.color);
        Assert.Equal(Color.white, slots[2].Find("Value").GetComponent<TextMeshProUGUI>().color);
        Assert.Empty(StatusApi.Row);
    }

    [Fact]
    public void Display_off_or_a_dead_player_shows_no_effects()
    {
        var host = World.Start("[Display UI]", "Effect display = Off");
        StatusApi.Available = false;
        host.Inhale(5f);
        Assert.True(TZPState.Reduction > 0f);
        // The reduction still builds while the display is Off. `?? false` covers a row or label
        // that was never created.
        Assert.False(Row(host)?.gameObject.activeSelf ?? false);
        Assert.False(Label(host)?.enabled ?? false);

        host = World.Start("[Display UI]", "Effect display = Text");
        host.Inhale(5f);
        Assert.True(Label(host)!.enabled);
        host.Player.KillPlayer();
        host.Frame();
        Assert.False(Label(host)!.enabled);
    }

    [Fact]
    public void Stage_countdowns_predict_when_Rush_wears_off()
    {
        var host = World.Start();
        host.Inhale(5f);
        Assert.Equal(new[] { true, true, true, true }, TZPLevels.On);
        var predicted = TZPLevels.Left[TZPLevels.Rush];
        var seconds = 0f;
        // The loop adds up frame time until the Rush flag clears. The total must land within 0.4 s
        // before and 0.2 s after the countdown read at the start.
        for (; TZPLevels.On[TZPLevels.Rush]; seconds += Example.Host.FrameTime) host.Frame();
        Assert.InRange(seconds, predicted - 0.4f, predicted + 0.2f);
        Assert.Equal(0f, TZPLevels.Left[TZPLevels.Overdose]);
    }
}
