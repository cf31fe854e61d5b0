/*
 * Draws the current effects as a horizontal icon row inside the vanilla HUD container, creating
 * GameObjects lazily and reusing them. Render hides the row when there is nothing to show,
 * otherwise creates the row once through Create, then repositions and rescales it on each call. It
 * hides every cached slot and lays out buffs before conditions at a fixed step. Slots are cached
 * per effect key in a shared dictionary; GetSlot builds each one's frame, icon and value children,
 * and Create empties that cache so slots are rebuilt under a new row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TZPPlus;

/// <summary>
/// Portable fallback row next to the vanilla HUD when Elad's HUD's StatusApi
/// is absent: the same frame, icon and value layout as vanilla's status
/// icons, assembled at runtime from the vanilla assets. Buffs come first,
/// conditions after them; the row starts past the icons Frailty's column
/// shows when that mod is present.
/// </summary>
internal static class VanillaRow
{
    /// <summary>
    /// One slot step is IconSize + Spacing = 38.38 units, used for both the slot advance and the
    /// Frailty offset.
    /// </summary>
    private const float IconSize = 35f;
    private const float Spacing = 3.38f;
    private const float ValueHeight = 14f;
    private const float FrameScale = 0.75f;
    /// <summary>
    /// The icon is nested under the frame, so the scales compound: the picture draws at 0.75 * 0.75
    /// = 0.5625 of the slot, about 19.7 units of 35.
    /// </summary>
    private const float PictureScale = 0.75f;
    /// <summary>
    /// Base anchored position of the row; configured offsets are added to x and y, while z is kept.
    /// </summary>
    private static readonly Vector3 FrailtyRow = new Vector3(15.85f, 23.4f, -5.55f);

    private sealed class Slot
    {
        public RectTransform Rect;
        public Image Frame;
        public Image Icon;
        public TextMeshProUGUI Value;
    }

    private static RectTransform _row;
    private static TMP_FontAsset _font;
    private static Material _fontMaterial;
    /// <summary>
    /// Entries outlive the effects that created them, so a key that returns keeps its GameObject.
    /// </summary>
    private static readonly Dictionary<string, Slot> Slots = new Dictionary<string, Slot>();

    internal static void Render(List<Effect> effects)
    {
        // A null or empty list only hides the row, keeping the row and its slots for reuse.
        if (effects == null || effects.Count == 0)
        {
            if (_row != null) _row.gameObject.SetActive(false);
            return;
        }
        // Create fails while HUDManager or its container is missing, so nothing draws and the next
        // call tries again.
        if (_row == null && !Create()) return;

        _row.gameObject.SetActive(true);
        var cfg = TZPConfig.Instance;
        var scale = cfg.IconRowScale.Value;
        // The row is offset past every icon Frailty's column currently shows.
        // Each visible Frailty icon pushes the row one slot right, e.g. two icons add 2 * (35
        // + 3.38) = 76.76 units before the config offset.
        int frailtyVisible = FrailtyVisibleIcons();
        _row.anchoredPosition3D = new Vector3(
            FrailtyRow.x + frailtyVisible * (IconSize + Spacing) + cfg.IconRowOffsetX.Value,
            FrailtyRow.y + cfg.IconRowOffsetY.Value, FrailtyRow.z);
        _row.localScale = Vector3.one * scale;
        // Only slots for effects in this list are re-enabled below, so effects gone from the list
        // disappear.
        foreach (var s in Slots.Values) s.Rect.gameObject.SetActive(false);

        float start = 0f;
        // Pass 0 draws buffs and pass 1 the rest, keeping list order within each group; start
        // carries across passes. Two buffs and one condition land at x 0, 38.38 and 76.76.
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (var e in effects)
            {
                if (e.IsBuff != (pass == 0)) continue;
                // Two effects with the same key share one slot: the later one wins, and the
                // earlier one's advance still leaves a gap.
                var slot = GetSlot(e.Key);
                slot.Rect.gameObject.SetActive(true);
                slot.Rect.anchoredPosition = new Vector2(start, 0f);
                slot.Frame.color = e.IsBuff ? new Color(e.Color.r, e.Color.g, e.Color.b, 0.5f) : new Color(e.Color.r, e.Color.g, e.Color.b, 0.22f);
                slot.Icon.sprite = e.Icon;
                slot.Icon.enabled = e.Icon != null;
                slot.Value.text = e.Value;
                // With ColoredBuffNumbers off, buff numbers turn white like conditions; ValueAlpha
                // sets the alpha of every number.
                var number = e.IsBuff && cfg.ColoredBuffNumbers.Value ? e.Color : Color.white;
                slot.Value.color = new Color(number.r, number.g, number.b, e.ValueAlpha);
                start += IconSize + Spacing;
            }
        }
    }

    /// <summary>
    /// How many icons are up in Frailty's own column. Runs every frame, hence
    /// the cached handle and the defensive catch rather than a compiled link.
    /// </summary>
    private static bool _frailtyChecked;
    private static System.Reflection.FieldInfo _conditionHud;

    private static int FrailtyVisibleIcons()
    {
        try
        {
            if (!_frailtyChecked)
            {
                _frailtyChecked = true;
                // _frailtyChecked is set before the search, so the lookup runs at most once; if
                // Frailty is not loaded by then, the field stays null and this returns 0.
                foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    // The catch sits inside the loop, so an assembly that throws is skipped and
                    // the search goes on.
                    try { if (asm.GetName().Name != "Frailty") continue;
                        _conditionHud = asm.GetType("Frailty.Patches.HUDPatch", false)?.GetField("conditionHud",
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                        break;
                    } catch {}
                }
            }
            var column = _conditionHud?.GetValue(null) as GameObject;
            // A missing, inactive or faded column (alpha at most 0.01) counts as no icons.
            if (column == null || !column.activeInHierarchy) return 0;
            var cg = column.GetComponent<CanvasGroup>();
            if (cg != null && cg.alpha <= 0.01f) return 0;
            int n = 0;
            // Only direct children that are active themselves are counted.
            foreach (Transform t in column.transform) if (t.gameObject.activeSelf) n++;
            return n;
        }
        catch { return 0; }
    }

    private static bool Create()
    {
        var hud = HUDManager.Instance;
        if (hud == null || hud.HUDContainer == null) return false;

        var go = new GameObject("TZPPlus_StatusRow", typeof(RectTransform));
        go.transform.SetParent(hud.HUDContainer.transform, false);
        _row = (RectTransform)go.transform;
        // Anchored at the container's bottom-left with a left-middle pivot, so slots extend
        // rightward from anchoredPosition.
        _row.anchorMin = _row.anchorMax = Vector2.zero;
        _row.pivot = new Vector2(0f, 0.5f);
        _row.sizeDelta = Vector2.zero;
        _row.anchoredPosition3D = FrailtyRow;
        // The HUD rows tilt with the meters.
        _row.rotation = Quaternion.Euler(0f, -14.141f, 0f);

        // Vanilla's control-tip font, falling back to the weight counter's.
        if (hud.controlTipLines != null && hud.controlTipLines.Length > 0 && hud.controlTipLines[0] != null)
        {
            _font = hud.controlTipLines[0].font;
            _fontMaterial = hud.controlTipLines[0].fontSharedMaterial;
        }
        else if (hud.weightCounter != null) _font = hud.weightCounter.font;
        // Cached slots still hang under any previous row, so clearing makes GetSlot build fresh
        // ones under this row.
        Slots.Clear();
        return true;
    }

    private static Slot GetSlot(string key)
    {
        // Unity's null check also catches a slot whose GameObject was destroyed, which is then
        // rebuilt.
        if (Slots.TryGetValue(key, out var s) && s.Rect != null) return s;
        s = new Slot();
        var go = new GameObject(key, typeof(RectTransform));
        go.transform.SetParent(_row, false);
        s.Rect = (RectTransform)go.transform;
        s.Rect.anchorMin = s.Rect.anchorMax = new Vector2(0f, 0.5f);
        s.Rect.pivot = new Vector2(0f, 0.5f);
        s.Rect.sizeDelta = new Vector2(IconSize, IconSize);

        // Frame sprite shared by benefits and conditions.
        s.Frame = NewImage("Frame", s.Rect, Icons.Frame);
        s.Frame.rectTransform.localScale = Vector3.one * FrameScale;
        // As a child of the frame, the icon inherits the frame's scale as well as its own.
        s.Icon = NewImage("Icon", s.Frame.rectTransform, null);
        s.Icon.rectTransform.localScale = Vector3.one * PictureScale;
        s.Icon.preserveAspect = true;

        var valueGo = new GameObject("Value", typeof(RectTransform));
        valueGo.transform.SetParent(s.Rect, false);
        var valueRect = (RectTransform)valueGo.transform;
        valueRect.anchorMin = valueRect.anchorMax = new Vector2(0.5f, 0.5f);
        // A bottom-centre pivot at y 14.125 puts the text's bottom edge just above the slot
        // centre, and the 55-wide box lets values wider than the 35-unit slot spill evenly to both
        // sides.
        valueRect.pivot = new Vector2(0.5f, 0f);
        valueRect.sizeDelta = new Vector2(55f, ValueHeight);
        valueRect.anchoredPosition = new Vector2(0f, 14.125f);
        s.Value = valueGo.AddComponent<TextMeshProUGUI>();
        if (_font != null) s.Value.font = _font;
        if (_fontMaterial != null) s.Value.fontSharedMaterial = _fontMaterial;
        s.Value.fontSize = 11f;
        s.Value.alignment = TextAlignmentOptions.Baseline;
        s.Value.enableWordWrapping = false;
        s.Value.overflowMode = TextOverflowModes.Overflow;
        s.Value.raycastTarget = false;

        Slots[key] = s;
        return s;
    }

    private static Image NewImage(string name, RectTransform parent, Sprite sprite)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        // Zero offsets with full anchors stretch the image to fill its parent exactly.
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
        var img = go.AddComponent<Image>();
        img.sprite = sprite;
        img.raycastTarget = false;
        return img;
    }
}
