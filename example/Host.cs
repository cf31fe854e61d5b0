/*
 * Drives the plugins as the game would, so a script of text commands can play a round and read
 * back what the player and the HUD show. The constructor loads the plugins first, so their Awake
 * runs before the canvas, HUD, players, terminal and round exist. Round then leaves the local
 * player holding a fresh TZP. Act turns one command into input held over time through During and
 * Run, which step Frame a whole number of times. Frame sets the static Time values and updates the
 * item, the player and the optional components in a fixed order, and Report turns the player, the
 * HUD, the plugin's static state and the optional second HUD and frailty manager into lines of
 * text.
 */
using System.Globalization;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using CustomHUD;
using Frailty.Manager;
using GameNetcodeStuff;
using TMPro;
using TZPPlus;
using TZPPlus.Patches;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// Plays the mod loader's and the game's part: loads the plugins, sets up a round with the HUD and
/// the local player holding a full TZP, and runs frames at 60 a second as the engine would.
/// </summary>
public sealed class Host
{
    /// <summary>
    /// Run divides by this, so one second is 60 frames and half a second is 30.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    public readonly PlayerControllerB Player;
    /// <summary>The local player's copy on another client.</summary>
    public readonly PlayerControllerB Copy;
    public readonly HUDManager Hud;
    public readonly Canvas Canvas;
    /// <summary>
    /// Assigned by Round, which the constructor calls, and replaced by a fresh item on every later
    /// Round; Frame updates only the current one.
    /// </summary>
    public TetraChemicalItem Tzp = null!;
    public Terminal Terminal = null!;
    public CustomHUD_Mono? EladHud;
    public ConditionManager? Conditions;

    public Host(bool eladsHud, bool frailty)
    {
        // When asked for, the second HUD loads before TZPPlus, and EladHud takes
        // CustomHUD_Mono.instance only after both plugins have run Awake.
        if (eladsHud) LoadPlugin<CustomHUD.Plugin>();
        LoadPlugin<TZPPlus.Plugin>();
        EladHud = eladsHud ? CustomHUD_Mono.instance : null;

        Canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        Hud = new GameObject("HUDManager").AddComponent<HUDManager>();
        // The HUD parts hang under HUDContainer, which hangs under the canvas; Report looks for
        // the plugin's status row under HUDContainer and for its reduction text directly under the
        // canvas.
        Hud.HUDContainer = UI("HUDContainer", Canvas.transform);
        Hud.weightCounter = UI("WeightCounter", Hud.HUDContainer.transform).AddComponent<TextMeshProUGUI>();
        Hud.controlTipLines = new[] { UI("ControlTip", Hud.HUDContainer.transform).AddComponent<TextMeshProUGUI>() };
        Hud.batteryMeter = UI("BatteryMeter", Hud.HUDContainer.transform).AddComponent<Image>();

        Player = new GameObject("Player").AddComponent<PlayerControllerB>();
        Player.sprintMeterUI = UI("SprintMeter", Hud.HUDContainer.transform).AddComponent<Image>();
        Copy = new GameObject("Player (other client)").AddComponent<PlayerControllerB>();
        // Linking the copy lets Report show the local player's health beside the health another
        // client sees.
        Player.copyOnOtherClient = Copy;
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Player;
        if (frailty) Conditions = Player.gameObject.AddComponent<ConditionManager>();
        StartTerminal();
        Round();
    }

    /// <summary>The ship's terminal starts, its store listing the TZP and a flashlight.</summary>
    public void StartTerminal()
    {
        Terminal = new GameObject("Terminal").AddComponent<Terminal>();
        Terminal.buyableItemsList = new[] { StoreItem<TetraChemicalItem>("TZP-Inhalant", 120), StoreItem<GrabbableObject>("Flashlight", 15) };
        Terminal.Start();
    }

    /// <summary>
    /// Builds a store entry whose spawn prefab carries a component of type T, so the TZP entry's
    /// prefab holds a TetraChemicalItem and the flashlight's a plain GrabbableObject.
    /// </summary>
    private static Item StoreItem<T>(string name, int price) where T : GrabbableObject
    {
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = name;
        item.creditsWorth = price;
        item.spawnPrefab = new GameObject(name);
        item.spawnPrefab.AddComponent<T>();
        return item;
    }

    /// <summary>
    /// Reads names and prices back from the terminal's list, so any change made to it after
    /// StartTerminal shows here; left untouched it reads store: TZP-Inhalant 120, Flashlight 15.
    /// </summary>
    public string Store() => "store: " + string.Join(", ", Terminal.buyableItemsList.Select(i => i.name + " " + i.creditsWorth));

    /// <summary>Adds the plugin as the mod loader does: its component runs Awake, then it is listed as loaded.</summary>
    public static T LoadPlugin<T>() where T : BaseUnityPlugin
    {
        // Adding the component runs Awake at once, so during Awake the plugin is not yet listed in
        // Chainloader.PluginInfos.
        var plugin = new GameObject(typeof(T).FullName).AddComponent<T>();
        // First throws when T carries no BepInPlugin attribute; loading a plugin a second time
        // overwrites its entry below.
        var guid = typeof(T).GetCustomAttributes(typeof(BepInPlugin), false).Cast<BepInPlugin>().First().GUID;
        Chainloader.PluginInfos[guid] = new PluginInfo { Instance = plugin };
        return plugin;
    }

    private static GameObject UI(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A new round: the ship loads (StartOfRound wakes) and the player starts alive and sober with a full TZP.</summary>
    public void Round()
    {
        new GameObject("StartOfRound").AddComponent<StartOfRound>();
        // The copy is reset along with the player, so both start at 100 health and match in
        // Report.
        foreach (var player in new[] { Player, Copy })
        {
            player.health = 100;
            player.isPlayerDead = player.criticallyInjured = false;
            player.drunkness = player.drunknessInertia = 0f;
            player.sprintMeter = 1f;
            player.insanityLevel = 0f;
        }
        // The loop above only sets fields, so the HUD is told the full health itself.
        Hud.UpdateHealthUI(100, false);
        // A new item every round; the previous one keeps its state but is no longer updated, held
        // or reported.
        Tzp = new GameObject("TZP-Inhalant").AddComponent<TetraChemicalItem>();
        Tzp.itemProperties = ScriptableObject.CreateInstance<Item>();
        Tzp.isHeld = true;
        Tzp.playerHeldBy = Player;
        Player.currentlyHeldObjectServer = Tzp;
        // One frame lets the plugins see the reset player and the held item before any action
        // runs.
        Frame();
    }

    /// <summary>One frame: the held item's Update, then the player's Update and LateUpdate, then the other mods'.</summary>
    public void Frame()
    {
        // Time.time and unscaledTime keep adding up across rounds and are never reset; deltaTime
        // is the same on every frame.
        Time.deltaTime = FrameTime;
        Time.time += FrameTime;
        Time.unscaledTime += FrameTime;
        // The held item updates before the player, and the other mods' components run after the
        // player's LateUpdate, so they read this frame's values.
        Tzp.Update();
        Player.Update();
        Player.LateUpdate();
        Conditions?.Update();
        EladHud?.UpdateFromPlayer(Player);
    }

    public void Run(float seconds)
    {
        // Rounds to whole frames: 2 s gives 120, 0.01 s gives 0.6 and so 1, and 0.005 s gives 0.3
        // and so none; a negative time runs no frame.
        var frames = Mathf.RoundToInt(seconds / FrameTime);
        for (var i = 0; i < frames; i++) Frame();
    }

    /// <summary>Holds the TZP's use button for the time given.</summary>
    public void Inhale(float seconds) => During(on => Tzp.ItemActivate(on, on), seconds);

    public void Sprint(float seconds) => During(on => Player.isSprinting = on, seconds);

    /// <summary>Stays away from the crew for the time given.</summary>
    public void Alone(float seconds) => During(on => Player.isPlayerAlone = on, seconds);

    /// <summary>Switches something on, runs the time given, then switches it off.</summary>
    private void During(Action<bool> set, float seconds)
    {
        set(true);
        Run(seconds);
        set(false);
    }

    /// <summary>Runs one action line; false for an unknown action or a bad number.</summary>
    public bool Act(string line)
    {
        // Splits on single spaces and drops empty words; when there are two or more words, the
        // last one must be a number.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        var number = 0f;
        // Invariant culture with NumberStyles.Float: inhale 2.5 gives 2.5, but inhale 2,5 and a
        // condition line with no number at the end both return false here.
        if (words.Length > 1 && !float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return false;
        var argument = words.Length > 1;
        switch (words[0])
        {
            case "inhale" when argument: Inhale(number); break;
            case "wait" when argument: Run(number); break;
            case "sprint" when argument: Sprint(number); break;
            case "alone" when argument: Alone(number); break;
            // The cast cuts toward zero, so damage 12.9 deals 12.
            case "damage" when argument: Player.DamagePlayer((int)number); break;
            case "fall" when argument: Player.DamagePlayer((int)number, CauseOfDeath.Gravity, fallDamage: true); break;
            case "die" when !argument: Player.KillPlayer(); Frame(); break;
            case "round" when !argument: Round(); break;
            // Needs exactly three words, the frailty manager and an enum name or number that
            // matches in case, as in condition Name 10, which adds a condition lasting 10 seconds;
            // if any of these is missing, the line falls to default and returns false.
            case "condition" when words.Length == 3 && Conditions != null && Enum.TryParse<ConditionType>(words[1], out var type):
                Conditions.conditions.Add(new Condition { type = type, duration = number });
                break;
            default: return false;
        }
        return true;
    }

    /// <summary>What the player and the HUD show.</summary>
    public string Report()
    {
        var s = new StringBuilder();
        s.AppendLine(F("health {0} (HUD {1}, other client {2}){3}", Player.health, Hud.healthShown, Copy.health, Player.criticallyInjured ? ", critically injured" : ""));
        s.AppendLine(F("reduction {0:0.0}%", TZPState.Reduction * 100f));
        // Shows fill and seconds left only while the meter's object is active.
        var battery = Hud.batteryMeter.gameObject.activeSelf ? F("{0:0.0}% {1:0.0} s", Hud.batteryMeter.fillAmount * 100f, Hud.batterySecondsLeft) : "hidden";
        s.AppendLine(F("gas {0:0.0}%, battery meter {1}", TZPItemPatches.Fuel(Tzp) * 100f, battery));
        // Indexes 0 to 3 of the plugin's level arrays name the four stages in StageNames order;
        // only those switched on are listed, or none.
        var stages = Enumerable.Range(0, 4).Where(i => TZPLevels.On[i]).Select(i => F("{0} {1:0.0} s", StageNames[i], TZPLevels.Left[i]));
        s.AppendLine(F("drunkness {0:0.00}, stages: {1}", Player.drunkness, string.Join(", ", stages.DefaultIfEmpty("none"))));
        // A reduction text that is missing or disabled adds no line.
        var text = Canvas.transform.Find("TZPPlus_ReductionText")?.GetComponent<TextMeshProUGUI>();
        if (text != null && text.enabled) s.AppendLine("text: " + text.text.Replace("\n", " | "));
        var row = Hud.HUDContainer.transform.Find("TZPPlus_StatusRow");
        if (row != null && row.gameObject.activeSelf)
        {
            // Only active slots are listed; each one needs a child named Value with a text
            // component, or this line throws.
            var slots = row.Cast<Transform>().Where(t => t.gameObject.activeSelf)
                .Select(t => F("{0} {1} at x {2:0.#}", t.name, t.Find("Value").GetComponent<TextMeshProUGUI>().text, ((RectTransform)t).anchoredPosition.x));
            s.AppendLine(F("icons at ({0:0.#}, {1:0.#}): {2}", ((RectTransform)row).anchoredPosition.x, ((RectTransform)row).anchoredPosition.y, string.Join(", ", slots)));
        }
        s.AppendLine(F("sprint meter {0:0}% {1}", Player.sprintMeter * 100f, Player.sprintMeterUI.color));
        s.AppendLine(F("speed {0:0.00}, jump {1:0.00}, paranoia {2:0.0} of {3:0}", Player.speedThisFrame, Player.jumpForceThisFrame, Player.insanityLevel, Player.maxInsanityLevel));
        // The first Volume found gives the concussion weight, and 0 when the scene has none.
        s.AppendLine(F("concussion {0:0.00}, lethal dose {1}, withdrawal {2:0.0} s", UnityEngine.Object.FindObjectOfType<Volume>()?.weight ?? 0f, LethalDose.Active ? "on" : "off", LethalDose.WithdrawalLeft));
        if (EladHud != null)
        {
            s.AppendLine(F("other HUD: health bar {0} alpha {1:0.00}, stamina bar {2}", EladHud.healthBar.color, EladHud.healthGroup.alpha, EladHud.staminaBar.color));
            s.AppendLine("other HUD row: " + string.Join(", ", StatusApi.Row.Select(e => F("{0} {1} (frame {2}, value {3})", e.Key, e.Value, e.Frame, e.ValueColor))));
        }
        if (Conditions != null)
            s.AppendLine("frailty: " + string.Join(", ", Conditions.conditions.Select(c => F("{0} {1:0.0} s", c.type, c.duration))));
        return s.ToString();
    }

    private static readonly string[] StageNames = { "Rush", "Slippery", "Dizzy", "Overdose" };

    /// <summary>
    /// Invariant culture keeps a point as the decimal mark whatever the machine's settings.
    /// </summary>
    private static string F(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
}
