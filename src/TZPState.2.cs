using GameNetcodeStuff;
using UnityEngine;

namespace TZPPlus;

/// <summary>
/// Per-frame state of the local player's TZP use. It is driven by PlayerPatches.UpdatePostfix and
/// fed by MarkInhaling from the item's Update.
/// </summary>
internal static class TZPState
{
    /// <summary>
    /// Healing never goes above this value.
    /// </summary>
    public const int MaxHealth = 100;

    public static float Reduction { get; private set; }
    /// <summary>
    /// True while the reduction is held at its level instead of decaying: during a counted puff or
    /// during the grace time.
    /// </summary>
    public static bool IsHolding => Reduction > 0f && (_qualified || _grace > 0f);

    // ---- inputs ---- //
    private static bool _inhalingFlag;
    /// <summary>
    /// The flag is set by the item patch and consumed once per Tick, so if it is not set again on a
    /// frame, that frame counts as not inhaling.
    /// </summary>
    public static void MarkInhaling() => _inhalingFlag = true;

    // ---- reduction timers ---- //
    private static float _puffTime;
    /// <summary>
    /// True once the current puff counts. It stays true until inhaling stops.
    /// </summary>
    private static bool _qualified;
    private static float _grace;

    // ---- healing ---- //
    private static float _healAccumulator;
    /// <summary>
    /// Whole HP already applied locally but not yet sent to the server. It is batched so that one
    /// RPC is sent at most every 0.5 s while healing.
    /// </summary>
    private static int _healNotSynced;
    private static float _healSyncTimer;

    public static void Tick(PlayerControllerB player, float dt)
    {
        var cfg = TZPConfig.Instance;
        bool inhaling = _inhalingFlag;
        // The flag is cleared before the null check, so a stale inhale cannot leak into the first
        // frame after the config loads.
        _inhalingFlag = false;

        if (cfg == null) return;

        // While dead or not controlled, all buffs and any dose end at once, so a respawn starts
        // clean.
        if (player.isPlayerDead || !player.isPlayerControlled)
        {
            ResetAll();
            LethalDose.Reset(player);
            return;
        }

        TickReduction(cfg, inhaling, dt);
        TickHealing(cfg, player, inhaling, dt);
        LethalDose.Tick(player, inhaling, dt);
        FrailtyInjuries.Tick(player, inhaling, dt);
    }

    private static void TickReduction(TZPConfig cfg, bool inhaling, float dt)
    {
        if (!cfg.ReductionEnabled.Value)
        {
            Reduction = 0f;
            _puffTime = 0f;
            _qualified = false;
            _grace = 0f;
            return;
        }

        // max is a 0 to 1 factor. For example, 40 % gives 0.4. The final clamp keeps Reduction
        // inside it.
        float max = Mathf.Clamp01(cfg.MaxReductionPercent.Value / 100f);
        float gainPerSec = Mathf.Max(0f, cfg.GainPercentPerSecond.Value) / 100f;

        if (inhaling)
        {
            _puffTime += dt;

            // the puff counts if it lasts long enough or there is no buff to extend yet; gain starts the frame after
            if (!_qualified && (Reduction <= 0f || _puffTime >= cfg.MinPuffSeconds.Value))
                _qualified = true;
            else if (_qualified)
                Reduction += gainPerSec * dt;
        }
        else
        {
            _puffTime = 0f;
            _qualified = false;
        }

        // while a counted puff is running: full. after stopping inhaling: grace first, then decay.
        if (_qualified)
        {
            // The grace timer is refilled every frame of a counted puff, so it only starts running
            // down once the puff ends.
            _grace = cfg.GraceSeconds.Value;
        }
        else if (_grace > 0f)
        {
            _grace -= dt;
        }
        else if (Reduction > 0f)
        {
            // Decay is linear. At 2 %/s, a 0.4 reduction reaches 0 in 20 s after the grace time.
            Reduction -= cfg.DecayPercentPerSecond.Value / 100f * dt;
        }

        Reduction = Mathf.Clamp(Reduction, 0f, max);
    }

    private static void TickHealing(TZPConfig cfg, PlayerControllerB player, bool inhaling, float dt)
    {
        if (inhaling && cfg.HealEnabled.Value && player.health < MaxHealth)
        {
            // Fractional HP is accumulated. At 5 HP/s and 60 fps, each frame adds about 0.083, so
            // 1 HP is applied about every 12 frames.
            _healAccumulator += cfg.HealPerSecond.Value * dt;
            int whole = Mathf.FloorToInt(_healAccumulator);
            if (whole > 0)
            {
                _healAccumulator -= whole;
                ApplyHeal(player, whole);
            }
        }
        else if (!inhaling)
        {
            // The accumulator is kept at full health while inhaling, but is dropped when inhaling
            // stops, so the leftover fraction does not carry into the next puff.
            _healAccumulator = 0f;
        }

        _healSyncTimer -= dt;
        // Stopping inhaling flushes any pending heal at once, without waiting for the timer.
        if (_healNotSynced > 0 && (_healSyncTimer <= 0f || !inhaling))
            SyncHealth(player);
    }

    private static void ApplyHeal(PlayerControllerB player, int amount)
    {
        int newHealth = Mathf.Min(MaxHealth, player.health + amount);
        int applied = newHealth - player.health;
        // Zero when health is already at MaxHealth. Nothing is marked for sync then.
        if (applied <= 0) return;

        player.health = newHealth;
        _healNotSynced += applied;

        if (HUDManager.Instance != null)
            HUDManager.Instance.UpdateHealthUI(newHealth, false);

        // healing to 10 HP or more pulls you out of a crit
        if (player.criticallyInjured && newHealth >= 10)
            player.MakeCriticallyInjured(false);
    }

    private static void SyncHealth(PlayerControllerB player)
    {
        // negative damage = heal; the other clients take over the new health
        player.DamagePlayerServerRpc(-_healNotSynced, player.health);
        // Cleared after the send. The local health is already final, so only the delta was
        // pending.
        _healNotSynced = 0;
        _healSyncTimer = 0.5f;
    }

    public static void ResetAll()
    {
        Reduction = 0f;
        _puffTime = 0f;
        _qualified = false;
        _grace = 0f;

        _healAccumulator = 0f;
        _healNotSynced = 0;

        _inhalingFlag = false;
        // Null is passed because no player is at hand here. Tick resets with the actual player
        // when it has one.
        LethalDose.Reset(null);
    }
}
