using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.UI;

namespace TZPPlus;

/// <summary>
/// Tints the vanilla stamina meter with the same color as the other buffs, based on how strong the buff is right now.
/// The meter is the one GameNetcodeStuff.PlayerControllerB.sprintMeterUI points to.
/// </summary>
internal static class VanillaTint
{
    private const float FadeSpeed = 2f;

    private static Image? _meter;
    private static Color _original;
    private static float _intensity;
    private static float _withdrawal;

    internal static void Tick(PlayerControllerB player)
    {
        TZPConfig? cfg = TZPConfig.Instance;
        Image? liveMeter = player != null ? player.sprintMeterUI : null;
        if (cfg == null || liveMeter == null) return;

        // A different meter object, for example after the HUD is rebuilt, becomes the new base:
        // its current color is kept as the original, and the buff tint starts again from zero.
        if (!ReferenceEquals(liveMeter, _meter))
        {
            _meter = liveMeter;
            _original = liveMeter.color;
            _intensity = 0f;
        }

        float max = Mathf.Clamp01(cfg.MaxReductionPercent.Value / 100f);
        // Tint strength is the share of the cap reached. For example, 0.2 reduction with a 40% cap
        // gives 0.5. The max > 0 check avoids dividing by zero when the cap is 0.
        float target = cfg.TintVanillaStamina.Value && max > 0f ? Mathf.Clamp01(TZPState.Reduction / max) : 0f;
        // At FadeSpeed 2, going from no tint to full tint takes 0.5 s.
        _intensity = Mathf.MoveTowards(_intensity, target, FadeSpeed * Time.deltaTime);

        // Withdrawal colors the meter red, independent of the tint setting.
        float wTarget = cfg.RedVanillaStaminaWithdrawal.Value && LethalDose.InWithdrawal ? 1f : 0f;
        _withdrawal = Mathf.MoveTowards(_withdrawal, wTarget, FadeSpeed * Time.deltaTime);

        // Once both fades are at zero and the color is back to the original, the meter is no
        // longer written to.
        if (_intensity <= 0f && _withdrawal <= 0f && liveMeter.color == _original) return;
        Color buff = BuffHud.BuffColor;
        Color wColor = StatusEffects.WithdrawalRed;
        // Alpha always comes from the original color, so only the hue fades.
        Color tinted = Color.Lerp(_original, new Color(buff.r, buff.g, buff.b, _original.a), _intensity);
        liveMeter.color = Color.Lerp(tinted, new Color(wColor.r, wColor.g, wColor.b, _original.a), _withdrawal);
    }
}
