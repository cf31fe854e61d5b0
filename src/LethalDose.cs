/*
 * Keeps the Lethal Dose state in static properties and drives a global post-processing volume for
 * its concussion look. Tick adds up inhale time, sets Active once LethalSeconds is reached, and
 * turns Active into a WithdrawalLeft countdown when Rush strength ends. It then counts that
 * countdown down by dt. The volume and its profile are built the first time the effect is on and
 * then reused. Reset clears all state and drops the volume weight to 0 at once.
 */
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace TZPPlus {
    // Lethal Dose (concussion until TZP wears off) -> Withdrawal (harder to walk, faster
    // stamina drain, weaker stamina regen, red stamina bar). Inhaling speeds up the
    // Withdrawal recovery.
    public static class LethalDose {
        static Volume _volume;
        static VolumeProfile _profile;

        public static bool Active { get; private set; }
        public static float WithdrawalLeft { get; private set; }
        public static bool InWithdrawal => WithdrawalLeft > 0f;
        public static float InhaledThisHigh { get; private set; }

        internal static void Tick(PlayerControllerB player, bool inhaling, float dt) {
            var cfg = TZPConfig.Instance;
            if (cfg == null || !cfg.LethalEnabled.Value) { Reset(player); return; }

            // Inhale time adds up across one high and resets only when the player is not in Lethal
            // Dose and drunkness has reached 0, so separate puffs during one high count together.
            if (inhaling) InhaledThisHigh += dt;
            else if (!Active && player.drunkness <= 0f) InhaledThisHigh = 0f;

            // Entering Lethal Dose clears any running withdrawal, so an overdose taken during
            // withdrawal starts the cycle again.
            if (!Active && InhaledThisHigh >= cfg.LethalSeconds.Value) {
                Active = true;
                WithdrawalLeft = 0f;
                Plugin.Log.LogInfo("Lethal Dose: concussed until the TZP wears off, then withdrawal.");
            }
            if (Active) {
                // The TZP wore off: recovery from here on takes WithdrawalSeconds.
                if (!inhaling && !TZPLevels.IsRush(player.drunkness)) {
                    Active = false;
                    InhaledThisHigh = 0f;
                    WithdrawalLeft = cfg.WithdrawalSeconds.Value;
                }
            } else if (WithdrawalLeft > 0f) {
                // Multipliers stack: inhale speed 2 and sedative speed 1.5 give 3, so one second
                // of dt removes three seconds. Only the inhale multiplier is held at 1 or more.
                var mult = inhaling ? Mathf.Max(1f, cfg.WithdrawalInhaleSpeed.Value) : 1f;
                // Sedatives (FrailtyMedical's Calm buff) speed it up on top.
                if (FrailtyInjuries.Has(player, "Calm")) mult *= cfg.SedativeWithdrawalSpeed.Value;
                WithdrawalLeft = Mathf.Max(0f, WithdrawalLeft - dt * mult);
            }
            UpdateVolume(Active, dt);
        }

        internal static void Reset(PlayerControllerB player) {
            Active = false;
            WithdrawalLeft = 0f;
            InhaledThisHigh = 0f;
            if (_volume != null) _volume.weight = 0f;
        }

        static void UpdateVolume(bool on, float dt) {
            try {
                if (_volume == null) {
                    // No volume is created until the effect first turns on.
                    if (!on) return;
                    // Global HDRP volume for the concussion.
                    var go = new GameObject("TZPPlus Lethal Dose Volume") { layer = 0 };
                    _volume = go.AddComponent<Volume>();
                    _volume.isGlobal = true;
                    _volume.priority = 36;
                    _volume.sharedProfile = ConcussionProfile();
                    _volume.weight = 0f;
                }
                // Lerp by 2*dt eases the weight in and out: at 60 fps each frame closes about 3.3%
                // of the remaining gap. When fading out, the weight is set to 0 once below 0.01,
                // because the lerp alone only approaches 0.
                _volume.weight = Mathf.Lerp(_volume.weight, on ? 1f : 0f, 2f * dt);
                if (!on && _volume.weight < 0.01f) _volume.weight = 0f;
            } catch (System.Exception e) {
                Plugin.Log.LogWarning("Lethal Dose concussion: " + e.Message);
            }
        }

        static VolumeProfile ConcussionProfile() {
            // The profile is built once and cached, so later calls return the same object.
            if (_profile != null) return _profile;
            _profile = ScriptableObject.CreateInstance<VolumeProfile>();
            _profile.name = "TZPPlus Concussion";
            var blur = _profile.Add<MotionBlur>(false);
            blur.intensity.Override(15.98f);
            blur.maximumVelocity.Override(200f);
            blur.minimumVelocity.Override(0f);
            var color = _profile.Add<ColorAdjustments>(false);
            color.colorFilter.Override(new Color(1f, 0.8066038f, 0.8066038f, 1f));
            var bloom = _profile.Add<Bloom>(false);
            bloom.intensity.Override(1f);
            var vignette = _profile.Add<Vignette>(false);
            vignette.mode.Override(VignetteMode.Procedural);
            vignette.intensity.Override(0.433f);
            vignette.smoothness.Override(1f);
            vignette.roundness.Override(1f);
            vignette.rounded.Override(false);
            return _profile;
        }
    }
}
