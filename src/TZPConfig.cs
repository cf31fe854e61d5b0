/*
 * Declares the mod's settings and binds them to the BepInEx config file in one constructor.
 * Gameplay entries go through CSync's BindSyncedEntry into SyncedEntry properties. Display entries
 * go through plain Bind into ConfigEntry properties. ConfigManager.Register is called only after
 * every entry is bound. The constructor also publishes the Instance that TZPState,
 * WithdrawalPatches and VanillaTint read each frame, so none of them has settings to work with
 * until a TZPConfig has been constructed.
 */
using BepInEx.Configuration;
using CSync.Extensions;
using CSync.Lib;

namespace TZPPlus;

/// <summary>
/// Config entries involving gameplay are synced with CSync, so every client uses the host's values.
/// Cosmetic entries (how effects are displayed) are client side only.
/// </summary>
public class TZPConfig : SyncedConfig2<TZPConfig>
{
    /// <summary>
    /// Several of these names share one section string: Healing, Reduction and Item all write to
    /// "General", Injuries and EladsHud to "Compatible", and Lethal and Paranoia to "Lethal Dose".
    /// Entries are grouped in the file by the string, not by the constant's name, so editing one
    /// string moves the entries of every constant that shares it.
    /// </summary>
    private const string Healing    = "General";
    private const string Reduction  = "General";
    private const string Display    = "Display UI";
    private const string Lethal     = "Lethal Dose";
    private const string Injuries   = "Compatible";
    private const string EladsHud   = "Compatible";
    private const string Item       = "General";
    private const string Paranoia   = "Lethal Dose";

    /// <summary>
    /// Assigned at the start of the constructor and never cleared. TZPState.Tick and
    /// VanillaTint.Tick return early while it is null, but WithdrawalPatches dereferences it with
    /// the null-forgiving operator instead of checking.
    /// </summary>
    public static TZPConfig? Instance { get; private set; }

    /// <summary>
    /// The attribute is applied to each property's backing field (field: target) while the setter
    /// stays private, so only this constructor assigns the entries. The null! initialisers only
    /// satisfy nullable analysis until the bindings below replace them.
    /// </summary>
    [field: SyncedEntryField] public SyncedEntry<bool>  HealEnabled          { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> HealPerSecond        { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<bool>  ReductionEnabled     { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> MaxReductionPercent  { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> GainPercentPerSecond { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> MinPuffSeconds       { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> GraceSeconds         { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> DecayPercentPerSecond { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<bool>  IncludeFallDamage     { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<bool>  LethalEnabled        { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> LethalSeconds        { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalSeconds    { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalPercent    { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalDrainPercent { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalInhaleSpeed   { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<bool>  InjuryHealEnabled    { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> InjuryInhaleSpeed    { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> GasSeconds           { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<int>   StorePrice           { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> WithdrawalParanoia     { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> CalmPerSecond          { get; private set; } = null!;
    [field: SyncedEntryField] public SyncedEntry<float> SedativeWithdrawalSpeed { get; private set; } = null!;

    // Display (client side only)
    public ConfigEntry<bool>         ShowFuelAsBattery        { get; private set; } = null!;
    /// <summary>
    /// Display entries are ordinary ConfigEntry values, so each client keeps its own value and
    /// nothing is sent to other players.
    /// </summary>
    public ConfigEntry<EffectDisplay> DisplayMode             { get; private set; } = null!;
    public ConfigEntry<bool>         ShowModEffects           { get; private set; } = null!;
    public ConfigEntry<bool>         ShowVanillaEffects       { get; private set; } = null!;
    public ConfigEntry<bool>         ColoredBuffNumbers       { get; private set; } = null!;
    public ConfigEntry<float>        IconRowOffsetX           { get; private set; } = null!;
    public ConfigEntry<float>        IconRowOffsetY           { get; private set; } = null!;
    public ConfigEntry<float>        IconRowScale             { get; private set; } = null!;
    public ConfigEntry<float>        BuffTextOffsetX          { get; private set; } = null!;
    public ConfigEntry<float>        BuffTextOffsetY          { get; private set; } = null!;
    public ConfigEntry<float>        BuffTextSize             { get; private set; } = null!;
    public ConfigEntry<bool>         TintVanillaStamina       { get; private set; } = null!;
    public ConfigEntry<bool>         RedVanillaStaminaWithdrawal { get; private set; } = null!;
    public ConfigEntry<bool>         RedEladsStaminaWithdrawal { get; private set; } = null!;
    public ConfigEntry<bool>         TintEladsHealthBar       { get; private set; } = null!;
    public ConfigEntry<bool>         TintEladsStaminaBar      { get; private set; } = null!;
    public ConfigEntry<string>       BuffColor                { get; private set; } = null!;

    /// <summary>
    /// The base call hands Plugin.GUID to CSync as the identifier for this config.
    /// </summary>
    public TZPConfig(ConfigFile cfg)
        : base(Plugin.GUID)
    {
        // Instance is published before any entry is bound, so until the constructor returns the
        // object is reachable while its entry properties are still null.
        Instance = this;

        HealEnabled = cfg.BindSyncedEntry(Healing, "Enable healing", true,
            "Inhaling TZP heals you.");
        // TZPState.TickHealing adds this value × dt to a fractional accumulator and applies only
        // whole points. For example, 5 per second at 0.02 s frames adds 0.1 per frame, which comes
        // to one HP every 10 frames.
        HealPerSecond = cfg.BindSyncedEntry(Healing, "Heal per second", 5f,
            new ConfigDescription("HP healed per second while inhaling (a full TZP tank lasts 38 seconds by default, see \"Seconds of gas per TZP\").",
                new AcceptableValueRange<float>(0f, 50f)));

        // When this is false, TickReduction zeroes the reduction, puff time, qualification and
        // grace on every tick, so turning it back on always starts from no buff.
        ReductionEnabled = cfg.BindSyncedEntry(Reduction, "Enable damage reduction", true,
            "Inhaling TZP builds up damage reduction against all damage (monsters, fall damage, etc.). Instant kills are not affected.");
        IncludeFallDamage = cfg.BindSyncedEntry(Reduction, "Include fall damage", true,
            "Also reduce fall damage.");
        // TickReduction divides this by 100, clamps it to 0..1 and caps Reduction there, so 40
        // gives a ceiling of 0.4. VanillaTint divides Reduction by the same ceiling, so the tint
        // reaches full strength exactly at the cap; a cap of 0 keeps the tint off.
        MaxReductionPercent = cfg.BindSyncedEntry(Reduction, "Max damage reduction %", 40f,
            new ConfigDescription("The most damage reduction you can build up.",
                new AcceptableValueRange<float>(0f, 90f)));
        // Converted to a fraction (2 → 0.02) and added as gain × dt only while a puff counts.
        // Max(0, …) keeps a negative value from shrinking the buff. Starting from zero with a 40%
        // cap, that takes 20 s of counted inhaling.
        GainPercentPerSecond = cfg.BindSyncedEntry(Reduction, "Reduction gained per second %", 2f,
            new ConfigDescription("Damage reduction gained per second of inhaling (2 = 20% after 10 s, 40% after 20 s).",
                new AcceptableValueRange<float>(0.1f, 50f)));
        // Compared with the running length of the current puff. With the default 2.5 and a buff
        // already active, a 2 s puff never qualifies, so it neither grows the buff nor resets
        // grace. A 2.5 s puff qualifies, and gain resumes from the tick after it qualifies.
        MinPuffSeconds = cfg.BindSyncedEntry(Reduction, "Minimum puff seconds", 2.5f,
            new ConfigDescription("Only applies while you already have a buff: a new puff must last this long before the buff stacks again and the grace timer resets (stacking starts from that moment). With no buff, inhaling counts right away.",
                new AcceptableValueRange<float>(0f, 10f)));
        // Copied into the grace timer on every tick while a puff counts, so the countdown starts
        // only after the exhale. Decay waits until the timer has reached zero or below.
        GraceSeconds = cfg.BindSyncedEntry(Reduction, "Grace seconds", 10f,
            new ConfigDescription("After a counted puff ends, the reduction stays this many seconds before it starts to decay. A new counted puff resets this timer.",
                new AcceptableValueRange<float>(0f, 60f)));
        // Subtracted as value / 100 × dt once grace is over. At the defaults, a full 40% buff
        // lasts 10 s of grace plus 20 s of decay after the last counted puff.
        DecayPercentPerSecond = cfg.BindSyncedEntry(Reduction, "Decay % per second", 2f,
            new ConfigDescription("How many percent of reduction are lost per second after the grace time.",
                new AcceptableValueRange<float>(0.1f, 100f)));

        ShowFuelAsBattery = cfg.Bind(Display, "Show TZP gas as battery", true,
            "Client side only (your own setting, not synced). Show the TZP's remaining gas in the battery meter (vanilla HUD and Elad's HUD; Elad's HUD also shows seconds left).");
        // BepInEx saves enum entries by member name, so renaming an EffectDisplay member makes a
        // saved value stop matching.
        DisplayMode = cfg.Bind(Display, "Effect display", EffectDisplay.Icons,
            "Client side only (your own setting, not synced). How buffs and debuffs are shown.\n" +
            "Icons - icons with a timer / value. With Elad's HUD (SleepyObrobex fork) they go in its row under the health bar (with tooltips);\n" +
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
        // BepInEx keeps the value inside the 0.5 to 2 range given here. The other float offsets
        // have no range, so any value is accepted.
        IconRowScale = cfg.Bind(Display, "Icon row size", 1f,
            new ConfigDescription("Client side only (your own setting, not synced). Icons next to the vanilla HUD: size of the icons.",
                new AcceptableValueRange<float>(0.5f, 2f)));
        BuffTextOffsetX = cfg.Bind(Display, "Text X offset", -20f,
            "Client side only (your own setting, not synced). Text display: horizontal position, measured from the bottom-right corner of the screen (negative = left).");
        BuffTextOffsetY = cfg.Bind(Display, "Text Y offset", 20f,
            "Client side only (your own setting, not synced). Text display: vertical position, measured from the bottom-right corner of the screen (positive = up).");
        BuffTextSize = cfg.Bind(Display, "Text size", 16f,
            new ConfigDescription("Client side only (your own setting, not synced). Text display: font size.",
                new AcceptableValueRange<float>(6f, 60f)));
        // VanillaTint moves its intensity toward Reduction / cap at a rate of 2 per second, so a
        // full fade takes half a second. Turning this off sets the target to 0, so an existing
        // tint fades out instead of vanishing at once.
        TintVanillaStamina = cfg.Bind(Display, "Tint vanilla stamina meter", true,
            "Client side only (your own setting, not synced). Vanilla HUD: fade the stamina meter to the reduction color while the damage reduction is active (stronger buff = stronger color).");
        // VanillaTint applies the gold tint first and then blends toward red by its own factor. At
        // full withdrawal the red therefore replaces the gold whatever the tint strength is.
        RedVanillaStaminaWithdrawal = cfg.Bind(Display, "Red vanilla stamina meter during withdrawal", true,
            "Client side only (your own setting, not synced). Vanilla HUD: the stamina meter turns red while you have Withdrawal (red wins over the gold tint).");
        // Kept as text. VanillaTint gets the color from BuffHud.BuffColor and never reads this
        // entry itself.
        BuffColor = cfg.Bind(Display, "Reduction color", "#FFC233",
            "Client side only (your own setting, not synced). Color (hex) of the damage reduction: its text line, its icon number (if colored) and the stamina / health bar tint.");

        LethalEnabled = cfg.BindSyncedEntry(Lethal, "Enable Lethal Dose", false,
            "Inhaling too much TZP in one go gives a Lethal Dose: you are concussed (motion blur, red tint and dark edges on the game view, not the HUD) until every TZP effect has worn off, then you go through withdrawal.");
        LethalSeconds = cfg.BindSyncedEntry(Lethal, "Seconds of inhaling for Lethal Dose", 20f,
            new ConfigDescription("Total seconds of inhaling during one high (until the TZP has fully worn off) that cause a Lethal Dose. Short puffs add up.",
                new AcceptableValueRange<float>(1f, 600f)));
        WithdrawalSeconds = cfg.BindSyncedEntry(Lethal, "Withdrawal seconds", 60f,
            new ConfigDescription("How long withdrawal lasts after the Lethal Dose ends.",
                new AcceptableValueRange<float>(0f, 600f)));
        // WithdrawalPatches turns this into a 0..1 strength (15 → 0.15). Movement speed is
        // multiplied by 0.85, and jump force by √0.85 ≈ 0.92, so jump height (about force squared)
        // drops by about the same 15%. Each frame's stamina gain keeps 85% of its size.
        WithdrawalPercent = cfg.BindSyncedEntry(Lethal, "Withdrawal strength %", 15f,
            new ConfigDescription("During withdrawal you walk and sprint this much slower, jump this much lower and stamina refills this much slower.",
                new AcceptableValueRange<float>(0f, 50f)));
        // WithdrawalPatches.LateUpdatePostfix applies this only on frames where stamina fell. It
        // scales the loss by 1 + value / 100, so 8 turns a 0.01 drop into 0.0108, and it never
        // lets the meter go below 0. A negative value counts as 0.
        WithdrawalDrainPercent = cfg.BindSyncedEntry(Lethal, "Withdrawal stamina drain %", 8f,
            new ConfigDescription("During withdrawal stamina also drains this much faster.",
                new AcceptableValueRange<float>(0f, 50f)));
        WithdrawalInhaleSpeed = cfg.BindSyncedEntry(Lethal, "Withdrawal countdown while inhaling", 10f,
            new ConfigDescription("While you inhale TZP, withdrawal counts down this many times faster (10 = every 0.1 s of inhaling takes 1 s off).",
                new AcceptableValueRange<float>(1f, 60f)));
        InjuryHealEnabled = cfg.BindSyncedEntry(Injuries, "Enable Frailty compatibility", false,
            "Needs the Frailty mod. On: inhaling TZP makes Frailty's broken/fractured legs and arms heal faster (speed below).");
        InjuryInhaleSpeed = cfg.BindSyncedEntry(Injuries, "Leg/arm injury countdown while inhaling", 10f,
            new ConfigDescription("While you inhale TZP, broken/fractured legs and arms count down this many times faster (10 = every 0.1 s of inhaling takes 1 s off).",
                new AcceptableValueRange<float>(1f, 60f)));
        TintEladsHealthBar = cfg.Bind(EladsHud, "Tint EladsHUD health bar", true,
            "Client side only (your own setting, not synced). If Elad's HUD is installed: fade the health bar to the reduction color (stronger buff = stronger color) and keep it visible while the reduction is active.");
        TintEladsStaminaBar = cfg.Bind(EladsHud, "Tint EladsHUD stamina bar", true,
            "Client side only (your own setting, not synced). If Elad's HUD is installed: fade the stamina bar to the reduction color too (it still turns red when stamina is low; AdvancedCompany's injector cyan shows on top while both are active).");
        RedEladsStaminaWithdrawal = cfg.Bind(EladsHud, "Red EladsHUD stamina bar during withdrawal", true,
            "Client side only (your own setting, not synced). If Elad's HUD is installed: its stamina bar turns red while you have Withdrawal (red wins over the gold tint).");
        // The default comes from TZPItemPatches.SecondsPerTank rather than a literal, so the
        // constant and this entry's default cannot drift apart.
        GasSeconds = cfg.BindSyncedEntry(Item, "Seconds of gas per TZP", Patches.TZPItemPatches.SecondsPerTank,
            new ConfigDescription("How many seconds of inhaling one full TZP lasts (vanilla 38).",
                new AcceptableValueRange<float>(5f, 600f)));
        // An int entry; values outside 0 to 2000 are clamped by BepInEx.
        StorePrice = cfg.BindSyncedEntry(Item, "Store price", 120,
            new ConfigDescription("Price of the TZP-Inhalant in the store (vanilla 120). Store sales still apply.",
                new AcceptableValueRange<int>(0, 2000)));
        WithdrawalParanoia = cfg.BindSyncedEntry(Paranoia, "Withdrawal paranoia multiplier", 1.5f,
            new ConfigDescription("While in Withdrawal, paranoia (the game's insanity) rises this many times faster when you're alone. It still drops normally near your crew. 1 = off.",
                new AcceptableValueRange<float>(1f, 5f)));
        // Bound under Item, which resolves to "General", while the other paranoia entry sits in
        // "Lethal Dose".
        CalmPerSecond = cfg.BindSyncedEntry(Item, "TZP calm per second", 2f,
            new ConfigDescription("While you inhale TZP, paranoia drops by this much per second (the game's max is 50; being near your crew drops it 3 per second). 0 = off.",
                new AcceptableValueRange<float>(0f, 50f)));
        // Bound under Lethal, so it appears in "Lethal Dose" next to the other withdrawal entries.
        SedativeWithdrawalSpeed = cfg.BindSyncedEntry(Lethal, "Sedatives Withdrawal speed", 2f,
            new ConfigDescription("Needs FrailtyMedical. While its Calm buff (Sedatives) is active, Withdrawal counts down this many times faster. 1 = off.",
                new AcceptableValueRange<float>(1f, 10f)));

        // Called last, so CSync registers the config only after every synced property above holds
        // its bound entry.
        ConfigManager.Register(this);
    }
}
