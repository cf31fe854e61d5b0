/*
 * Hooks an optional custom HUD, when loaded, so its health and stamina bars fade toward the buff
 * color as damage reduction builds and its stamina bar turns red during withdrawal. TryPatch runs
 * once at startup: it finds the HUD's class and private fields by reflection and adds a postfix to
 * its update method only when all of them exist. The postfix reads the cached FieldInfos on every
 * call and keeps two smoothed values, _intensity and _withdrawal, that each move at most FadeSpeed
 * per second.
 */
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace TZPPlus {
    internal static class EladsHudCompat {
        public const string EladsHudGuid = "me.eladnlg.customhud";
        const string AdvancedCompanyEladsPatchId = "AdvancedCompany.EladsHUDCompat";
        const float FadeSpeed = 2f;
        static FieldInfo _healthBar, _healthGroup, _staminaBar, _staminaWarnColor, _colorLerp;
        /// <summary>
        /// The untinted health color is saved once per HUD instance, so each frame blends from that
        /// original and not from the previous frame's tinted color.
        /// </summary>
        static object _lastHud;
        static Color _originalHealthColor;
        static float _intensity, _withdrawal;

        public static void TryPatch(Harmony harmony) {
            try {
                // Returns without logging if the HUD isn't loaded. A missing class, method or
                // field below only logs a warning and leaves the bars alone.
                if (!Chainloader.PluginInfos.TryGetValue(EladsHudGuid, out var info) || info.Instance == null) return;
                var type = info.Instance.GetType().Assembly.GetType("CustomHUD_Mono");
                if (type != null) {
                    _healthBar = AccessTools.Field(type, "healthBar");
                    _healthGroup = AccessTools.Field(type, "healthGroup");
                    _staminaBar = AccessTools.Field(type, "staminaBar");
                    _staminaWarnColor = AccessTools.Field(type, "staminaWarnColor");
                    _colorLerp = AccessTools.Field(type, "colorLerp");
                }
                var update = type != null ? AccessTools.Method(type, "UpdateFromPlayer") : null;
                if (update == null || _healthBar == null || _healthGroup == null || _staminaBar == null || _staminaWarnColor == null || _colorLerp == null) {
                    Plugin.Log.LogWarning("Elad's HUD found, but its bar fields changed. Bar tint disabled.");
                    return;
                }

                // High priority and the before list make this postfix run ahead of the patch
                // registered under AdvancedCompanyEladsPatchId on the same method.
                harmony.Patch(
                    update,
                    postfix: new HarmonyMethod(typeof(EladsHudCompat).GetMethod(nameof(UpdateFromPlayerPostfix), BindingFlags.NonPublic | BindingFlags.Static)) {
                        priority = Priority.High,
                        before = new[] { AdvancedCompanyEladsPatchId }
                    });
                Plugin.Log.LogInfo("Elad's HUD found: health and stamina bars fade to the reduction color while it is active.");
            } catch (Exception e) {
                Plugin.Log.LogError("Failed to hook Elad's HUD: " + e);
            }
        }

        static void UpdateFromPlayerPostfix(object __instance) {
            try {
                var cfg = TZPConfig.Instance;
                if (cfg == null) return;

                var health = _healthBar.GetValue(__instance) as Image;
                if (health == null) return;

                if (__instance != _lastHud) {
                    _lastHud = __instance;
                    _originalHealthColor = health.color;
                }

                // Target is the reduction relative to its cap. With MaxReductionPercent 40 and a
                // reduction of 0.2, target is 0.2 / 0.4 = 0.5. A cap of 0 gives target 0 and
                // avoids dividing by zero. At FadeSpeed 2, a full 0 to 1 fade takes half a second.
                var cap = Mathf.Clamp01(cfg.MaxReductionPercent.Value / 100f);
                var target = cap > 0f ? Mathf.Clamp01(TZPState.Reduction / cap) : 0f;
                _intensity = Mathf.MoveTowards(_intensity, target, FadeSpeed * Time.deltaTime);
                var color = BuffHud.BuffColor;

                var healthTint = cfg.TintEladsHealthBar.Value ? _intensity : 0f;
                // The color is rebuilt from the saved original every frame, so once the tint
                // reaches 0 the bar shows its original color again.
                health.color = Color.Lerp(_originalHealthColor, color, healthTint);
                if (healthTint > 0f && _healthGroup.GetValue(__instance) is CanvasGroup group && group != null) {
                    // Keep the bar visible while it is tinted.
                    group.alpha = Mathf.Max(group.alpha, healthTint);
                }

                var staminaTint = cfg.TintEladsStaminaBar.Value ? _intensity : 0f;
                var withdrawal = cfg.RedEladsStaminaWithdrawal.Value && LethalDose.InWithdrawal ? 1f : 0f;
                _withdrawal = Mathf.MoveTowards(_withdrawal, withdrawal, FadeSpeed * Time.deltaTime);
                if (staminaTint > 0f || _withdrawal > 0f) {
                    var stamina = _staminaBar.GetValue(__instance) as Image;
                    if (stamina != null) {
                        // The buff color is first blended toward the HUD's own warning color by
                        // its colorLerp and then mixed into the current bar color by the tint.
                        // Withdrawal red is applied last, so it shows over the buff tint when both
                        // are active.
                        var warn = (Color)_staminaWarnColor.GetValue(__instance);
                        var lerp = (float)_colorLerp.GetValue(__instance);
                        if (staminaTint > 0f)
                            stamina.color = Color.Lerp(stamina.color, Color.Lerp(color, warn, lerp), staminaTint);
                        if (_withdrawal > 0f)
                            stamina.color = Color.Lerp(stamina.color, StatusEffects.WithdrawalRed, _withdrawal);
                    }
                }
            } catch { }
        }
    }
}
