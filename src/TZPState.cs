/*
 * Turns a per-frame inhaling signal into a damage-reduction buff and gradual healing, and forwards
 * the same signal to LethalDose and FrailtyInjuries. MarkInhaling raises a flag that the next Tick
 * reads and clears, so a mark made after Tick counts one frame late. Heals change health at once
 * and reach the server in batches.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace TZPPlus;

internal static class TZPState
{
    public const int MaxHealth = 100;

    public static float Reduction { get; private set; }

    /// <summary>
    /// False while the buff only decays: it needs a counted puff or grace time left.
    /// </summary>
    public static bool IsHolding => Reduction > 0f && (_qualified || _grace > 0f);

    /// <summary>Set by MarkInhaling and consumed by the next Tick.</summary>
    private static bool _inhalingFlag;
    public static void MarkInhaling() => _inhalingFlag = true;

    /// <summary>This frame's inhaling state.</summary>
    public static bool InhalingNow { get; private set; }

    private static float _puffTime;
    private static bool _qualified;
    private static float _grace;
    private static float _healAccumulator;
    private static int _healNotSynced;
    private static float _healSyncTimer;

    public static void Tick(PlayerControllerB player, float dt)
    {
        TZPConfig? cfg = TZPConfig.Instance;
        bool inhaling = _inhalingFlag;
        _inhalingFlag = false;
        InhalingNow = inhaling;
        // The flag is cleared even without a config, so a stale mark never carries over.
        if (cfg == null) return;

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

        float maxReduction = Mathf.Clamp01(cfg.MaxReductionPercent.Value / 100f);
        float gainPerSecond = Mathf.Max(0f, cfg.GainPercentPerSecond.Value) / 100f;

        if (inhaling)
        {
            _puffTime += dt;
            // With no buff, the first inhaling tick qualifies but gains nothing, because of the
            // else-if; gain starts on the next tick.
            if (!_qualified && (Reduction <= 0f || _puffTime >= cfg.MinPuffSeconds.Value))
                _qualified = true;
            else if (_qualified) Reduction += gainPerSecond * dt;
        }
        else
        {
            // Exhale: the first few seconds don't count, so a meaningless two-second puff does not refresh your buff.
            _puffTime = 0f;
            _qualified = false;
        }

        // Grace time over, then fall off over time.
        if (_qualified) _grace = cfg.GraceSeconds.Value;
        else if (_grace > 0f) _grace -= dt;
        else if (Reduction > 0f) Reduction -= cfg.DecayPercentPerSecond.Value / 100f * dt;

        // Also undoes decay overshoot below zero, e.g. 0.001 minus 0.0004 per tick.
        Reduction = Mathf.Clamp(Reduction, 0f, maxReduction);
    }

    private static void TickHealing(TZPConfig cfg, PlayerControllerB player, bool inhaling, float dt)
    {
        if (inhaling && cfg.HealEnabled.Value && player.health < MaxHealth)
        {
            _healAccumulator += cfg.HealPerSecond.Value * dt;
            // At 5 HP/s and dt 0.25 the accumulator reaches 1.25: 1 HP is applied and 0.25 carries
            // over.
            int whole = Mathf.FloorToInt(_healAccumulator);
            if (whole > 0)
            {
                _healAccumulator -= whole;
                ApplyHeal(player, whole);
            }
        }
        else if (!inhaling)
        {
            _healAccumulator = 0f;
        }

        _healSyncTimer -= dt;
        // Heals are sent at most every 0.5 s while inhaling, and right away once inhaling stops.
        if (_healNotSynced > 0 && (_healSyncTimer <= 0f || !inhaling))
            SyncHealth(player);
    }

    private static void ApplyHeal(PlayerControllerB player, int amount)
    {
        int newHealth = Mathf.Min(MaxHealth, player.health + amount);
        int applied = newHealth - player.health;
        if (applied <= 0) return;

        player.health = newHealth;
        _healNotSynced += applied;

        if (HUDManager.Instance != null)
            HUDManager.Instance.UpdateHealthUI(newHealth, false);
        // Integer division: the threshold is 10.
        if (player.criticallyInjured && newHealth >= MaxHealth / 10)
            player.MakeCriticallyInjured(false);
    }

    private static void SyncHealth(PlayerControllerB player)
    {
        // Negative damage heals and syncs through the game's own server RPC.
        player.DamagePlayerServerRpc(-_healNotSynced, player.health);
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
        InhalingNow = false;
        LethalDose.Reset(null);
    }
}
