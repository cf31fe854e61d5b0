using System;
using System.Reflection;
using UnityEngine;

namespace TZPPlus;

/// <summary>
/// Shows TZP's effect icons inside LansaNix's Elad's HUD status row,
/// above the vanilla health bar. Uses that fork's StatusApi through
/// reflection; when the mod or the row is absent, the bridge reports
/// unavailable and VanillaRow keeps the icons by the vanilla HUD.
/// </summary>
internal static class EladBridge
{
    /// <summary>
    /// Set before the probe runs, so a failed or partial lookup is never retried; later calls only
    /// re-read the Available property.
    /// </summary>
    private static bool _checked;
    private static Action<string, Sprite, bool, Color, string, Color, string, string> _show;
    private static PropertyInfo _available;

    internal static bool Available
    {
        get
        {
            if (!_checked)
            {
                _checked = true;
                try
                {
                    // Missing plugin, a null instance or a row-less build all leave _show null,
                    // which makes Available false.
                    if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(EladsHudCompat.EladsHudGuid, out var info)
                        && info.Instance != null)
                    {
                        var api = info.Instance.GetType().Assembly.GetType("CustomHUD.StatusApi");
                        var show = api?.GetMethod("Show", BindingFlags.Public | BindingFlags.Static);
                        _available = api?.GetProperty("Available", BindingFlags.Public | BindingFlags.Static);
                        if (show != null && _available != null)
                        {
                            // Binding a typed delegate once avoids reflection on every Show call;
                            // it throws if the Show signature differs, which the catch below turns
                            // into "unavailable".
                            _show = (Action<string, Sprite, bool, Color, string, Color, string, string>)
                                Delegate.CreateDelegate(typeof(Action<string, Sprite, bool, Color, string, Color, string, string>), show);
                            Plugin.Log.LogInfo("Elad's HUD status row found: TZP icons go under its health bar.");
                        }
                        else Plugin.Log.LogInfo("Elad's HUD found without a status row (not the LansaNix fork): TZP icons go next to the vanilla HUD.");
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Elad's HUD status row: " + ex.Message);
                    _show = null;
                }
            }
            // Available is re-read on every call because the other mod can switch its row off at
            // runtime; any exception there counts as unavailable.
            try { return _show != null && (bool)_available.GetValue(null); }
            catch { return false; }
        }
    }

    /// <summary>Draws one entry the way the vanilla HUD draws its own: frame behind the icon, value underneath, tinted the same way vanilla tints its numbers (alpha carries the blink).</summary>
    internal static void Show(Effect e)
    {
        // Buff frames sit at half alpha, condition frames at 0.22, the same values VanillaRow
        // uses, so both rows look alike.
        var frame = e.IsBuff ? new Color(e.Color.r, e.Color.g, e.Color.b, 0.5f)
                             : new Color(e.Color.r, e.Color.g, e.Color.b, 0.22f);
        var number = e.IsBuff ? new Color(e.Color.r, e.Color.g, e.Color.b, e.ValueAlpha)
                              : new Color(1f, 1f, 1f, e.ValueAlpha);
        // Callers must check Available first; _show is null otherwise and this call would throw.
        _show(e.Key, e.Icon, e.IsBuff, frame, e.Value, number, e.Title, e.Description);
    }
}
