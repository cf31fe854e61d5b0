/*
 * Holds the plugin entry point and the status effect list that is rebuilt each frame. Awake stores
 * the logger and builds the config, so both exist before it applies every Harmony patch in the
 * assembly and then tries the optional custom HUD hook. StatusEffects.Tick rebuilds a shared
 * Effects list from the current state and sends it to a single display: the custom HUD bridge or
 * the fallback row for icons, or BuffHud for text. The displays not chosen are passed null.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus {
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("com.sigurd.csync", "5.0.0")]
    [BepInDependency(EladsHudCompat.EladsHudGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin {
        public const string GUID = "Obrobex.TZPPlus";
        public const string NAME = "TZPPlus";
        public const string VERSION = "1.1.0";
        internal static ManualLogSource Log;

        void Awake() {
            Log = Logger;
            new TZPConfig(Config);
            var harmony = new Harmony(GUID);
            harmony.PatchAll(typeof(Plugin).Assembly);
            EladsHudCompat.TryPatch(harmony);
            Log.LogInfo(NAME + " " + VERSION + " loaded: TZP heals, shows its gas, builds up damage reduction, and too much gives a Lethal Dose.");
        }
    }

    internal static class StatusEffects {
        internal static readonly Color BuffGold = new Color(1f, 0.72f, 0.11f);
        internal static readonly Color DebuffRed = new Color(1f, 0f, 0.216f);
        internal static readonly Color WithdrawalRed = new Color(0.9f, 0.08f, 0.12f);
        /// <summary>
        /// One list is reused: Tick clears and refills it, so its contents are only valid until the
        /// next Tick.
        /// </summary>
        static readonly List<Effect> Effects = new List<Effect>();

        internal static void Tick(PlayerControllerB player) {
            Effects.Clear();
            var cfg = TZPConfig.Instance;
            if (cfg != null && player != null && !player.isPlayerDead && cfg.DisplayMode.Value != EffectDisplay.Off) {
                // If collecting fails, the partial list is dropped so no half-built set of effects
                // is shown.
                try { Collect(cfg, player); } catch (System.Exception e) { Plugin.Log.LogWarning("Status effects: " + e.Message); Effects.Clear(); }
            }
            // With no config the mode falls back to Icons, but the list is empty in that case.
            var display = cfg != null ? cfg.DisplayMode.Value : EffectDisplay.Icons;
            var byIcon = display == EffectDisplay.Icons;
            var viaElad = byIcon && EladBridge.Available;
            // Icons go to the custom HUD when it is loaded, else to the fallback row.
            if (viaElad) {
                foreach (var effect in Effects) EladBridge.Show(effect);
            }
            VanillaRow.Render(byIcon && !viaElad ? Effects : null);
            BuffHud.Render(display == EffectDisplay.Text ? Effects : null);
        }

        static void Collect(TZPConfig cfg, PlayerControllerB player) {
            // The threshold keeps a tiny leftover reduction from showing as 1%.
            if (cfg.ShowModEffects.Value && TZPState.Reduction > 0.0005f) {
                var holding = TZPState.IsHolding;
                // Subtracting 0.001 before rounding up keeps float error from adding a percent:
                // 0.25 shows 25%, while 0.2501 gives 25.009 and shows 26%. When not holding, the
                // alpha swings between 0.45 and 1.
                Effects.Add(new Effect {
                    Key = "TZPPlus.DamageReduction",
                    Icon = Icons.Reduction,
                    IsBuff = true,
                    Color = BuffHud.BuffColor,
                    Value = string.Format("{0}%", Mathf.CeilToInt(TZPState.Reduction * 100f - 0.001f)),
                    // Unchanged while you hold; blinks once you stop.
                    ValueAlpha = holding ? 1f : 0.45f + 0.55f * Mathf.Abs(Mathf.Sin(Time.time * 3f)),
                    Title = "Damage Reduction",
                    Description = "You take less damage. Keep inhaling to build it up; it holds for a while after you stop, then fades."
                });
            }

            // Must run before the stage and Lethal Dose entries below, which read TZPLevels.On and
            // TZPLevels.Left.
            TZPLevels.Update(player);

            if (cfg.ShowVanillaEffects.Value) {
                AddStage(TZPLevels.Rush, "TZPPlus.Rush", Icons.Rush, buff: true,
                    title: "TZP Rush",
                    description: "You move faster and sprinting barely uses stamina, but stamina also refills slower.");
                AddStage(TZPLevels.Slippery, "TZPPlus.Slippery", Icons.Slippery, buff: false,
                    title: "Slippery",
                    description: "You're slow to start and stop moving and slide around.");
                AddStage(TZPLevels.Dizzy, "TZPPlus.Dizzy", Icons.Dizzy, buff: false,
                    title: "Dizzy",
                    description: "Your camera lags behind your mouse.");
                AddStage(TZPLevels.Overdose, "TZPPlus.Overdose", Icons.Overdose, buff: false,
                    title: "Overdose",
                    description: "Your voice is pitched up, your vision is hazy and sounds are muffled.");
            }

            if (cfg.ShowModEffects.Value) {
                // Lethal Dose shows the Rush time left, since Active ends only once Rush strength
                // is gone.
                if (LethalDose.Active)
                    Effects.Add(Debuff("TZPPlus.LethalDose", Icons.LethalDose, "Lethal Dose",
                        "You took way too much TZP. You're concussed until every TZP effect wears off, then withdrawal kicks in.",
                        TZPLevels.Left[TZPLevels.Rush]));
                if (LethalDose.InWithdrawal)
                    Effects.Add(Debuff("TZPPlus.Withdrawal", Icons.Withdrawal, "Withdrawal",
                        "You walk, run and jump a bit worse, your stamina refills slower and drains a little faster. Inhaling TZP makes it wear off faster.",
                        LethalDose.WithdrawalLeft));
            }
        }

        static void AddStage(int stage, string key, Sprite icon, bool buff, string title, string description) {
            if (!TZPLevels.On[stage]) return;
            var e = Debuff(key, icon, title, description, TZPLevels.Left[stage]);
            // Every stage is built as a debuff and switched to buff gold when flagged, so Rush
            // uses the same timer formatting.
            if (buff) { e.IsBuff = true; e.Color = BuffGold; }
            Effects.Add(e);
        }

        /// <summary>
        /// A time of 0 or less leaves the value blank. A time of five seconds or less dims it to
        /// 0.55 alpha.
        /// </summary>
        static Effect Debuff(string key, Sprite icon, string title, string description, float secondsLeft) => new Effect {
            Key = key,
            Icon = icon,
            IsBuff = false,
            Color = DebuffRed,
            Title = title,
            Description = description,
            Value = secondsLeft > 0f ? FormatTime(secondsLeft) : "",
            ValueAlpha = secondsLeft > 0f && secondsLeft <= 5f ? 0.55f : 1f
        };

        /// <summary>
        /// Rounds up to whole seconds: 4.2 gives "5s", 59.5 gives 60 and so "1:00", 125 gives
        /// "2:05".
        /// </summary>
        internal static string FormatTime(float seconds) {
            var s = Mathf.CeilToInt(seconds);
            return s < 60 ? s + "s" : (s / 60) + ":" + (s % 60).ToString("00");
        }
    }
}
