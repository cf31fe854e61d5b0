/*
 * Sorts the player's drunkness into four stage flags and forecasts how long each one will last.
 * Update refreshes On on every call but reruns Predict at most every 0.25 seconds of unscaled
 * time, so Left can trail On a little. Both curves fall back to the raw drunkness when the round
 * or its curve is missing.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace TZPPlus {
    // TZP's different intensities, from the vanilla drunkness curves. IsRush is also
    // the Lethal Dose check (Rush strength or stronger).
    public static class TZPLevels {
        public const int Rush = 0, Slippery = 1, Dizzy = 2, Overdose = 3;
        public static readonly bool[] On = new bool[4];
        public static readonly float[] Left = new float[4];
        static float _nextPredict;

        public static float SpeedCurve(float d) {
            var round = StartOfRound.Instance;
            return round != null && round.drunknessSpeedEffect != null ? round.drunknessSpeedEffect.Evaluate(d) : d;
        }

        public static float SideCurve(float d) {
            var round = StartOfRound.Instance;
            return round != null && round.drunknessSideEffect != null ? round.drunknessSideEffect.Evaluate(d) : d;
        }

        public static bool IsOn(int stage, float d) {
            switch (stage) {
                // Rush and Overdose go through the round's curves, while Slippery and Dizzy
                // compare drunkness directly.
                case Rush: return d > 0.02f && SpeedCurve(d) > 0.25f;
                case Slippery: return d > 0.3f;
                case Dizzy: return d > 0.5f;
                default: return SideCurve(d) > 0.6f;
            }
        }

        public static bool IsRush(float d) => IsOn(Rush, d);

        internal static void Update(PlayerControllerB player) {
            var d = player.drunkness;
            for (var i = 0; i < 4; i++) On[i] = IsOn(i, d);
            if (Time.unscaledTime < _nextPredict) return;
            _nextPredict = Time.unscaledTime + 0.25f;
            Predict(player);
        }

        // Where the vanilla drain equation leads: how long Rush, Slippery, Dizzy and
        // Overdose still last.
        static void Predict(PlayerControllerB player) {
            var d = player.drunkness;
            var inertia = player.drunknessInertia;
            var speed = player.drunknessSpeed;
            for (var i = 0; i < 4; i++) Left[i] = 0f;
            var t = 0f;
            // Steps the drain equation in 0.1-second steps, for at most 9000 steps (900 seconds).
            // For each stage it records the time of the last step in which that stage was still
            // on. It stops early once no stage is on and drunkness is falling, so drunkness that
            // is still rising keeps the forecast going.
            for (var s = 0; s < 9000 && d > 0f; s++) {
                var before = d;
                d = Mathf.Clamp01(d + 0.0083333337f * speed * inertia);
                if (d > 0f)
                    inertia = Mathf.Clamp(inertia - 0.033333335f * speed / Mathf.Clamp(Mathf.Abs(inertia), 0.2f, 1f), -2.5f, 2.5f);
                t += 0.1f;
                var any = false;
                for (var i = 0; i < 4; i++) {
                    if (IsOn(i, d)) { Left[i] = t; any = true; }
                }
                if (!any && d < before) break;
            }
        }
    }
}
