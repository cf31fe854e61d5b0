/*
 * Draws the active effects as one bottom-right text block on the HUD's root canvas, and works out
 * the configured buff color. Render gets the current effect list, or null to hide the label. The
 * label is built from the weight counter's canvas and font the first time it can be, kept in a
 * static field, and refilled on every call. BuffColor parses the configured string only when it
 * differs from the one parsed last.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TZPPlus {
    internal static class BuffHud {
        static TextMeshProUGUI _text;
        static string _colorSource;
        static readonly Color DefaultColor = new Color(1f, 0.76f, 0.2f);
        static Color _color = DefaultColor;

        public static Color BuffColor {
            get {
                var s = TZPConfig.Instance != null ? TZPConfig.Instance.BuffColor.Value : null;
                if (s != _colorSource) {
                    _colorSource = s;
                    // An empty or unparsable string falls back to DefaultColor: "#00FF00" gives
                    // green, "nope" gives the default gold.
                    if (string.IsNullOrEmpty(s) || !ColorUtility.TryParseHtmlString(s, out _color)) _color = DefaultColor;
                }
                return _color;
            }
        }

        public static void Render(List<Effect> effects) {
            var cfg = TZPConfig.Instance;
            if (cfg == null || effects == null || effects.Count == 0) {
                if (_text != null) _text.enabled = false;
                return;
            }
            // If the HUD or its weight counter isn't ready yet, nothing is drawn this call and
            // creation is tried again on the next one.
            if (_text == null && !TryCreate()) return;
            _text.enabled = true;
            _text.rectTransform.anchoredPosition = new Vector2(cfg.BuffTextOffsetX.Value, cfg.BuffTextOffsetY.Value);
            _text.fontSize = cfg.BuffTextSize.Value;
            _text.color = Color.white;

            var sb = new StringBuilder();
            // Pass 0 writes every buff and pass 1 every debuff, so buffs come first and each group
            // keeps list order. Debuff titles are moved 35% toward white.
            for (var pass = 0; pass < 2; pass++) {
                foreach (var effect in effects) {
                    if (effect.IsBuff != (pass == 0)) continue;
                    var c = effect.IsBuff ? effect.Color : Color.Lerp(effect.Color, Color.white, 0.35f);
                    // ValueAlpha becomes a two-digit hex alpha tag, e.g. 0.45 -> 114.75 -> 115 ->
                    // "73". The closing <alpha=#FF> restores full opacity for the next line.
                    var vAlpha = Mathf.RoundToInt(Mathf.Clamp01(effect.ValueAlpha) * 255f);
                    if (sb.Length > 0) sb.Append('\n');
                    sb.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(c)).Append(">").Append(effect.Title).Append("</color>");
                    if (!string.IsNullOrEmpty(effect.Value))
                        sb.Append("  <alpha=#").Append(vAlpha.ToString("X2")).Append(">").Append(effect.Value).Append("<alpha=#FF>");
                }
            }
            _text.text = sb.ToString();
        }

        static bool TryCreate() {
            var hud = HUDManager.Instance;
            if (hud == null || hud.weightCounter == null || hud.weightCounter.canvas == null) return false;
            var canvas = hud.weightCounter.canvas.rootCanvas;
            // Parented without keeping world position, so the configured offsets set in Render
            // alone place it.
            var go = new GameObject("TZPPlus_ReductionText", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            var rt = (RectTransform)go.transform;
            // Weight counter style, bottom right, vanilla font.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(1f, 0f);
            rt.sizeDelta = new Vector2(400f, 200f);
            _text = go.AddComponent<TextMeshProUGUI>();
            _text.font = hud.weightCounter.font;
            _text.alignment = TextAlignmentOptions.BottomRight;
            _text.enableWordWrapping = false;
            _text.raycastTarget = false;
            return true;
        }
    }
}
