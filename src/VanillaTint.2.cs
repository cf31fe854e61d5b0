using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.UI;

namespace TZPPlus;

/// <summary>
/// Optional vanilla stamina tint: blue while buffed, red while
/// withdrawing. Touches only the sprint meter's colour and fades it back
/// to the original; standalone, no compatibility branches.
/// </summary>
internal static class VanillaTint
{
    private const float FadeSpeed = 2f;

    private static Image _meter;
    private static Color _original;
    private static float _intensity;
    private static float _withdrawal;

    internal static void Tick(PlayerControllerB player)
    {
        var cfg = TZPConfig.Instance;
        var meter = player != null ? player.sprintMeterUI : null;
        if (cfg == null || meter == null) return;

        // Capture the true original whenever the meter object changes.
        if (meter != _meter)
        {
            _meter = meter;
            _original = meter.color;
            _intensity = 0f;
        }

        // A max reduction of 0 or less disables the blue, which also avoids dividing by zero;
        // values over 100 clamp to 1.
        float maxDrink = Mathf.Clamp01(cfg.MaxReductionPercent.Value / 100f);
        float target = cfg.TintVanillaStamina.Value && maxDrink > 0f
            ? Mathf.Clamp01(TZPState.Reduction / maxDrink) : 0f;
        // At FadeSpeed 2 a full fade from 0 to 1 takes half a second.
        _intensity = Mathf.MoveTowards(_intensity, target, FadeSpeed * Time.deltaTime);
        // Withdrawal's red takes precedence over the buff blue while it lasts.
        float redTarget = cfg.RedVanillaStaminaWithdrawal.Value && LethalDose.InWithdrawal ? 1f : 0f;
        _withdrawal = Mathf.MoveTowards(_withdrawal, redTarget, FadeSpeed * Time.deltaTime);

        // Writing stops once both fades reach zero and the meter is back at its original colour,
        // so other code can change the colour afterwards.
        if (_intensity <= 0f && _withdrawal <= 0f && meter.color == _original) return;   // already clean

        var buff = BuffHud.BuffColor;
        var withdrawal = StatusEffects.WithdrawalRed;
        var blueTinted = Color.Lerp(_original, new Color(buff.r, buff.g, buff.b, _original.a), _intensity);
        // Red is lerped over the blue result, so at full withdrawal the meter is entirely red
        // whatever the buff level; alpha stays the original.
        meter.color = Color.Lerp(blueTinted, new Color(withdrawal.r, withdrawal.g, withdrawal.b, _original.a), _withdrawal);
    }
}
