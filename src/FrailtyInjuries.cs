/*
 * While the player inhales TZP, speeds up the healing of leg and arm injuries kept by a separate
 * condition manager component, and lets other code ask whether the player has a given condition.
 * Tick and Has both go through Find, which looks up the manager type and the condition fields by
 * reflection once and afterwards only reports whether _manager is still set. Tick shortens each
 * matching condition's duration field in place. An exception there clears _manager, which turns
 * off both Tick and Has for the rest of the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace TZPPlus {
    internal static class FrailtyInjuries {
        /// <summary>
        /// Only these condition types are shortened. The type field is compared through ToString,
        /// so enum and string values match the same way.
        /// </summary>
        static readonly HashSet<string> Healed = new HashSet<string> { "BrokenLeg", "FracturedLeg", "BrokenArm", "FracturedArm" };
        static bool _checked;
        static Type _manager;
        static FieldInfo _conditions, _duration, _type;

        internal static void Tick(PlayerControllerB player, bool inhaling, float dt) {
            var cfg = TZPConfig.Instance;
            if (!inhaling || cfg == null || player == null || !cfg.InjuryHealEnabled.Value) return;
            var speed = cfg.InjuryInhaleSpeed.Value;
            // A speed of 1 or less would add nothing, so it returns before any reflection.
            if (speed <= 1f || !Find()) return;
            try {
                var manager = player.GetComponent(_manager);
                if (manager == null || !(_conditions.GetValue(manager) is IEnumerable conditions)) return;
                // extra is the time removed on top of the condition's own countdown: speed 3 with
                // dt 0.02 removes another 0.04 per call.
                var extra = dt * (speed - 1f);
                foreach (var condition in conditions) {
                    if (condition == null || !Healed.Contains(_type.GetValue(condition)?.ToString() ?? "")) continue;
                    var left = Convert.ToSingle(_duration.GetValue(condition)) - extra;
                    // The result is converted back to the field's declared type so that SetValue
                    // accepts it.
                    _duration.SetValue(condition, Convert.ChangeType(left, _duration.FieldType));
                }
            } catch (Exception e) {
                Plugin.Log.LogWarning("Frailty injuries: " + e.Message);
                _manager = null;
            }
        }

        // Whether the player has a condition of this type, such as FrailtyMedical's Calm buff.
        internal static bool Has(PlayerControllerB player, string type) {
            if (player == null || !Find()) return false;
            var manager = player.GetComponent(_manager);
            if (manager == null || !(_conditions.GetValue(manager) is IEnumerable conditions)) return false;
            foreach (var condition in conditions)
                if (condition != null && _type.GetValue(condition)?.ToString() == type) return true;
            return false;
        }

        /// <summary>
        /// The lookup runs once. The first assembly with the matching name ends the search, and one
        /// that throws while being read is skipped. If the manager type exists but any field is
        /// missing, _manager is cleared and a warning is logged.
        /// </summary>
        static bool Find() {
            if (!_checked) {
                _checked = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                    try {
                        if (assembly.GetName().Name != "Frailty") continue;
                        _manager = assembly.GetType("Frailty.Manager.ConditionManager", false);
                        var condition = assembly.GetType("Frailty.Manager.Condition", false);
                        if (_manager != null && condition != null) {
                            _conditions = AccessTools.Field(_manager, "conditions");
                            _duration = AccessTools.Field(condition, "duration");
                            _type = AccessTools.Field(condition, "type");
                        }
                    } catch { continue; }
                    break;
                }
                if (_manager != null && (_conditions == null || _duration == null || _type == null)) {
                    Plugin.Log.LogWarning("Frailty changed: inhaling TZP no longer speeds up leg/arm injuries.");
                    _manager = null;
                }
            }
            return _manager != null;
        }
    }
}
