// Stand-in for the other HUD mod, which can't be had here: its plugin, the status row that other
// mods fill through StatusApi, and its HUD with health and stamina bars that it colours itself
// each frame. Nothing is drawn.
using System.Collections.Generic;
using BepInEx;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.UI;

namespace CustomHUD
{
    [BepInPlugin("me.eladnlg.customhud", "CustomHUD", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake() => new GameObject("CustomHUD").AddComponent<CustomHUD_Mono>();
    }

    public class StatusEntry
    {
        public string Key, Value, Title, Description;
        public Sprite Icon;
        public bool IsBuff;
        public Color Frame, ValueColor;
    }

    /// <summary>The status row under the health bar: what other mods show in it this frame.</summary>
    public static class StatusApi
    {
        private static readonly List<StatusEntry> Pending = new List<StatusEntry>();

        /// <summary>Whether the row is on.</summary>
        public static bool Available { get; set; } = true;

        /// <summary>The entries the row showed at the last HUD update.</summary>
        public static List<StatusEntry> Row { get; private set; } = new List<StatusEntry>();

        public static void Show(string key, Sprite icon, bool isBuff, Color frame, string value, Color valueColor, string title, string description)
            => Pending.Add(new StatusEntry { Key = key, Icon = icon, IsBuff = isBuff, Frame = frame, Value = value, ValueColor = valueColor, Title = title, Description = description });

        internal static void Draw()
        {
            Row = new List<StatusEntry>(Pending);
            Pending.Clear();
        }
    }
}

public class CustomHUD_Mono : MonoBehaviour
{
    private static readonly Color HealthColor = new Color(0.9f, 0.2f, 0.2f);
    private static readonly Color StaminaColor = new Color(0.9f, 0.6f, 0.1f);
    public static CustomHUD_Mono instance;
    public Image healthBar;
    public CanvasGroup healthGroup;
    public Image staminaBar;
    public Color staminaWarnColor = new Color(1f, 0.1f, 0.1f);
    /// <summary>How far the stamina bar has turned to its warning colour.</summary>
    public float colorLerp;

    private void Awake()
    {
        instance = this;
        var health = new GameObject("Health", typeof(RectTransform), typeof(CanvasGroup));
        health.transform.SetParent(transform, false);
        healthGroup = health.GetComponent<CanvasGroup>();
        healthBar = health.AddComponent<Image>();
        var stamina = new GameObject("Stamina", typeof(RectTransform));
        stamina.transform.SetParent(transform, false);
        staminaBar = stamina.AddComponent<Image>();
    }

    /// <summary>Fills and colours the bars from the player; the health bar fades out at full health. Then draws the status row.</summary>
    public void UpdateFromPlayer(PlayerControllerB player)
    {
        healthBar.fillAmount = player.health / 100f;
        healthBar.color = HealthColor;
        healthGroup.alpha = player.health < 100 ? 1f : Mathf.MoveTowards(healthGroup.alpha, 0f, Time.deltaTime);
        staminaBar.fillAmount = player.sprintMeter;
        colorLerp = Mathf.Clamp01((0.3f - player.sprintMeter) / 0.3f);
        staminaBar.color = Color.Lerp(StaminaColor, staminaWarnColor, colorLerp);
        CustomHUD.StatusApi.Draw();
    }
}
