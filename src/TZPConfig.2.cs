using BepInEx.Configuration;
using CSync.Extensions;
using CSync.Lib;

namespace TZPPlus;

/// <summary>
/// Holds every setting of the mod. The SyncedEntry values are taken from the host by CSync, so all
/// players heal, reduce damage and overdose by the same rules; the plain ConfigEntry values stay
/// local to each client.
/// </summary>
public class TZPConfig : SyncedConfig2<TZPConfig>
{
    /// <summary>
    /// Set in the constructor. Code that ticks before the config exists has to check it for null,
    /// as TZPState.Tick does.
    /// </summary>
    public static TZPConfig Instance { get; private set; }

    /// <summary>
    /// The number prefixes keep the sections in this order in the config file and in config
    /// editors, which sort by section name.
    /// </summary>
    private const string Healing = "1. Healing";
    private const string Reduction = "2. Damage Reduction";
    private const string Display = "3. Display UI";
    private const string Lethal = "4. Lethal Dose";
    private const string Injuries = "5. Frailty injuries";
    private const string EladsHud = "6. EladsHUD compatibility";

    /// <summary>
    /// [field: SyncedEntryField] marks the backing field, so CSync finds the auto-property for
    /// syncing; a plain property attribute would not be seen.
    /// </summary>
    [field: SyncedEntryField] public SyncedEntry<bool> HealEnabled { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> HealPerSecond { get; private set; }

    [field: SyncedEntryField] public SyncedEntry<bool> ReductionEnabled { get; private set; }
    /// <summary>
    /// Stored as a percent and divided by 100 at use, so 40 means a factor of 0.4.
    /// </summary>
    [field: SyncedEntryField] public SyncedEntry<float> MaxReductionPercent { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> GainPercentPerSecond { get; private set; }
    /// <summary>
    /// Read by TZPState.TickReduction. A puff only counts when a buff already exists and the puff
    /// has lasted this long.
    /// </summary>
    [field: SyncedEntryField] public SyncedEntry<float> MinPuffSeconds { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> GraceSeconds { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> DecayPercentPerSecond { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<bool> IncludeFallDamage { get; private set; }

    [field: SyncedEntryField] public SyncedEntry<bool> LethalEnabled { get; private set; }
    /// <summary>
    /// The upper bound of 38 matches TZPItemPatches.SecondsPerTank, so a dose can be reached with
    /// one full tank.
    /// </summary>
    [field: SyncedEntryField] public SyncedEntry<float> LethalSeconds { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalSeconds { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalPercent { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalDrainPercent { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalInhaleSpeed { get; private set; }

    [field: SyncedEntryField] public SyncedEntry<bool> InjuryHealEnabled { get; private set; }
    [field: SyncedEntryField] public SyncedEntry<float> InjuryInhaleSpeed { get; private set; }

    /// <summary>
    /// Display settings are plain Bind entries, not synced, because they only change how this
    /// client's HUD looks.
    /// </summary>
    public ConfigEntry<bool> ShowFuelAsBattery { get; private set; }
    public ConfigEntry<EffectDisplay> DisplayMode { get; private set; }
    public ConfigEntry<bool> ShowModEffects { get; private set; }
    public ConfigEntry<bool> ShowVanillaEffects { get; private set; }
    public ConfigEntry<bool> ColoredBuffNumbers { get; private set; }
    public ConfigEntry<float> IconRowOffsetX { get; private set; }
    public ConfigEntry<float> IconRowOffsetY { get; private set; }
    public ConfigEntry<float> IconRowScale { get; private set; }
    public ConfigEntry<float> BuffTextOffsetX { get; private set; }
    public ConfigEntry<float> BuffTextOffsetY { get; private set; }
    public ConfigEntry<float> BuffTextSize { get; private set; }
    public ConfigEntry<bool> TintVanillaStamina { get; private set; }
    public ConfigEntry<bool> RedVanillaStaminaWithdrawal { get; private set; }
    public ConfigEntry<bool> RedEladsStaminaWithdrawal { get; private set; }
    public ConfigEntry<bool> TintEladsHealthBar { get; private set; }
    public ConfigEntry<bool> TintEladsStaminaBar { get; private set; }
    /// <summary>
    /// Parsed as a hex color elsewhere. An unparsable value is not checked here.
    /// </summary>
    public ConfigEntry<string> BuffColor { get; private set; }

    /// <summary>
    /// The string passed to the base is the sync GUID. Host and clients must use the same one or
    /// the synced values never arrive.
    /// </summary>
    public TZPConfig(ConfigFile cfg) : base("Miles.TZPPlus")
    {
        // Set before the entries are bound, so Instance is already non-null while the constructor
        // is still running.
        Instance = this;

        HealEnabled = cfg.BindSyncedEntry(Healing, "Enable healing", true,
            "Inhaling TZP heals you.");
        // AcceptableValueRange clamps values edited in the file. For example, 60 becomes 50.
        HealPerSecond = cfg.BindSyncedEntry(Healing, "Heal per second", 5f,
            new ConfigDescription(
                "HP healed per second while inhaling (a full TZP tank lasts 38 seconds).",
                new AcceptableValueRange<float>(0f, 50f)));

        ReductionEnabled = cfg.BindSyncedEntry(Reduction, "Enable damage reduction", true,
            "Inhaling TZP builds up damage reduction against all damage (monsters, fall damage, etc.). Instant kills are not affected.");
        IncludeFallDamage = cfg.BindSyncedEntry(Reduction, "Include fall damage", true,
            "Also reduce fall damage.");
        MaxReductionPercent = cfg.BindSyncedEntry(Reduction, "Max damage reduction %", 40f,
            new ConfigDescription(
                "The most damage reduction you can build up.",
                new AcceptableValueRange<float>(0f, 90f)));
        // The example in the description comes from gain × time: 2 %/s × 20 s = 40 %. That equals
        // the default max, so any further gain is clamped away.
        GainPercentPerSecond = cfg.BindSyncedEntry(Reduction, "Reduction gained per second %", 2f,
            new ConfigDescription(
                "Damage reduction gained per second of inhaling (2 = 20% after 10 s, 40% after 20 s).",
                new AcceptableValueRange<float>(0.1f, 50f)));
        MinPuffSeconds = cfg.BindSyncedEntry(Reduction, "Minimum puff seconds", 2.5f,
            new ConfigDescription(
                "Only applies while you already have a buff: a new puff must last this long before the buff stacks again and the grace timer resets (stacking starts from that moment). With no buff, inhaling counts right away.",
                new AcceptableValueRange<float>(0f, 10f)));
        GraceSeconds = cfg.BindSyncedEntry(Reduction, "Grace seconds", 10f,
            new ConfigDescription(
                "After a counted puff ends, the reduction stays this many seconds before it starts to decay. A new counted puff resets this timer.",
                new AcceptableValueRange<float>(0f, 60f)));
        DecayPercentPerSecond = cfg.BindSyncedEntry(Reduction, "Decay % per second", 2f,
            new ConfigDescription(
                "How many percent of reduction are lost per second after the grace time.",
                new AcceptableValueRange<float>(0.1f, 100f)));

        ShowFuelAsBattery = cfg.Bind(Display, "Show TZP gas as battery", true,
            "Client side only (your own setting, not synced). Show the TZP's remaining gas in the battery meter (vanilla HUD and Elad's HUD; Elad's HUD also shows seconds left).");
        DisplayMode = cfg.Bind(Display, "Effect display", EffectDisplay.Icons,
            "Client side only (your own setting, not synced). How buffs and debuffs are shown.\n" +
            "Icons - icons with a timer / value. With Elad's HUD (LansaNix fork) they go in its row under the health bar (with tooltips);\n" +
            "        otherwise next to the vanilla HUD, like Frailty's injury icons.\n" +
            "Text - small text lines in the bottom-right corner.\n" +
            "Off - nothing.");
        ShowModEffects = cfg.Bind(Display, "Show TZPPlus effects", true,
            "Client side only (your own setting, not synced). Show the effects this mod adds: Damage Reduction (buff, with its %), Lethal Dose and Withdrawal (debuffs, with time left).\n" +
            "Works with both Effect display options: as icons when it is Icons, as text lines when it is Text. Nothing shows when Effect display is Off.");
        ShowVanillaEffects = cfg.Bind(Display, "Show vanilla TZP effects", false,
            "Client side only (your own setting, not synced). Show the effects the game's own TZP already has: TZP Rush (buff: faster, cheaper sprinting) and Slippery, Dizzy, Overdose (debuffs), each with the time until it wears off.\n" +
            "Works with both Effect display options: as icons when it is Icons, as text lines when it is Text. Nothing shows when Effect display is Off.");
        ColoredBuffNumbers = cfg.Bind(Display, "Buff icon numbers in buff color", false,
            "Client side only (your own setting, not synced). The number above each BUFF icon (the Damage Reduction % and the TZP Rush time left).\n" +
            "Off: white, like the debuff numbers. On: the buff's own color (gold).\n" +
            "Only for the icons next to the vanilla HUD. Elad's HUD has its own setting for its row (ColoredBuffNumbers), and the Text display always colors the names.");
        IconRowOffsetX = cfg.Bind(Display, "Icon row X offset", 0f,
            "Client side only (your own setting, not synced). Icons next to the vanilla HUD: move the row left/right (negative = left).");
        IconRowOffsetY = cfg.Bind(Display, "Icon row Y offset", 0f,
            "Client side only (your own setting, not synced). Icons next to the vanilla HUD: move the row up/down (negative = down).");
        IconRowScale = cfg.Bind(Display, "Icon row size", 1f,
            new ConfigDescription(
                "Client side only (your own setting, not synced). Icons next to the vanilla HUD: size of the icons.",
                new AcceptableValueRange<float>(0.5f, 2f)));
        BuffTextOffsetX = cfg.Bind(Display, "Text X offset", -20f,
            "Client side only (your own setting, not synced). Text display: horizontal position, measured from the bottom-right corner of the screen (negative = left).");
        BuffTextOffsetY = cfg.Bind(Display, "Text Y offset", 20f,
            "Client side only (your own setting, not synced). Text display: vertical position, measured from the bottom-right corner of the screen (positive = up).");
        BuffTextSize = cfg.Bind(Display, "Text size", 16f,
            new ConfigDescription(
                "Client side only (your own setting, not synced). Text display: font size.",
                new AcceptableValueRange<float>(6f, 60f)));

        TintVanillaStamina = cfg.Bind(Display, "Tint vanilla stamina meter", true,
            "Client side only (your own setting, not synced). Vanilla HUD: fade the stamina meter to the reduction color while the damage reduction is active (stronger buff = stronger color).");
        RedVanillaStaminaWithdrawal = cfg.Bind(Display, "Red vanilla stamina meter during withdrawal", true,
            "Client side only (your own setting, not synced). Vanilla HUD: the stamina meter turns red while you have Withdrawal (red wins over the gold tint).");
        BuffColor = cfg.Bind(Display, "Reduction color", "#FFC233",
            "Client side only (your own setting, not synced). Color (hex) of the damage reduction: its text line, its icon number (if colored) and the stamina / health bar tint.");

        // Off by default. When it is off, LethalDose is expected to apply neither the concussion
        // nor withdrawal.
        LethalEnabled = cfg.BindSyncedEntry(Lethal, "Enable Lethal Dose", false,
            "Inhaling too much TZP in one go gives a Lethal Dose: you are concussed (motion blur, red tint and dark edges on the game view, not the HUD) until every TZP effect has worn off, then you go through withdrawal.");
        LethalSeconds = cfg.BindSyncedEntry(Lethal, "Seconds of inhaling for Lethal Dose", 20f,
            new ConfigDescription(
                "Total seconds of inhaling during one high (until the TZP has fully worn off) that cause a Lethal Dose. Short puffs add up.",
                new AcceptableValueRange<float>(1f, 38f)));
        WithdrawalSeconds = cfg.BindSyncedEntry(Lethal, "Withdrawal seconds", 60f,
            new ConfigDescription(
                "How long withdrawal lasts after the Lethal Dose ends.",
                new AcceptableValueRange<float>(0f, 600f)));
        WithdrawalPercent = cfg.BindSyncedEntry(Lethal, "Withdrawal strength %", 15f,
            new ConfigDescription(
                "During withdrawal you walk and sprint this much slower, jump this much lower and stamina refills this much slower.",
                new AcceptableValueRange<float>(0f, 50f)));
        WithdrawalDrainPercent = cfg.BindSyncedEntry(Lethal, "Withdrawal stamina drain %", 8f,
            new ConfigDescription(
                "During withdrawal stamina also drains this much faster.",
                new AcceptableValueRange<float>(0f, 50f)));
        // 10 means one second of inhaling takes ten seconds off the withdrawal.
        WithdrawalInhaleSpeed = cfg.BindSyncedEntry(Lethal, "Withdrawal countdown while inhaling", 10f,
            new ConfigDescription(
                "While you inhale TZP, withdrawal counts down this many times faster (10 = every 0.1 s of inhaling takes 1 s off).",
                new AcceptableValueRange<float>(1f, 60f)));

        InjuryHealEnabled = cfg.BindSyncedEntry(Injuries, "Enable Frailty compatibility", false,
            "Needs the Frailty mod. On: inhaling TZP makes Frailty's broken/fractured legs and arms heal faster (speed below).");
        InjuryInhaleSpeed = cfg.BindSyncedEntry(Injuries, "Leg/arm injury countdown while inhaling", 10f,
            new ConfigDescription(
                "While you inhale TZP, broken/fractured legs and arms count down this many times faster (10 = every 0.1 s of inhaling takes 1 s off).",
                new AcceptableValueRange<float>(1f, 60f)));

        TintEladsHealthBar = cfg.Bind(EladsHud, "Tint EladsHUD health bar", true,
            "Client side only (your own setting, not synced). If Elad's HUD is installed: fade the health bar to the reduction color (stronger buff = stronger color) and keep it visible while the reduction is active.");
        TintEladsStaminaBar = cfg.Bind(EladsHud, "Tint EladsHUD stamina bar", true,
            "Client side only (your own setting, not synced). If Elad's HUD is installed: fade the stamina bar to the reduction color too (it still turns red when stamina is low; AdvancedCompany's injector cyan shows on top while both are active).");
        RedEladsStaminaWithdrawal = cfg.Bind(EladsHud, "Red EladsHUD stamina bar during withdrawal", true,
            "Client side only (your own setting, not synced). If Elad's HUD is installed: its stamina bar turns red while you have Withdrawal (red wins over the gold tint).");

        // Registers this instance with CSync. All synced entries must be bound before this call,
        // or they are not part of the sync.
        ConfigManager.Register(this);
    }
}
