// Stand-in for the game's own classes, which can't be had here: the fields and methods the plugin
// uses, and per frame only what the game must do for the plugin's jobs to show. The methods the
// plugin patches are real methods, kept from inlining so Harmony's patches always run.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum CauseOfDeath { Unknown, Bludgeoning, Gravity }

public class Item : ScriptableObject
{
    /// <summary>The store price.</summary>
    public int creditsWorth;
    public GameObject spawnPrefab;
    public bool requiresBattery;
    public float batteryUsage;
    public bool itemIsTrigger;
}

public class Battery
{
    public bool empty;
    public float charge;

    public Battery(bool isEmpty, float newCharge)
    {
        empty = isEmpty;
        charge = newCharge;
    }
}

public class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public Battery insertedBattery;
    public bool isHeld;
    public PlayerControllerB playerHeldBy;

    public virtual void Update() { }

    /// <summary>The use button: pressed (buttonDown) or let go.</summary>
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
}

public class TetraChemicalItem : GrabbableObject
{
    /// <summary>Seconds of gas in a full tank.</summary>
    private const float TankSeconds = 38f;
    private bool emittingGas;
    private float fuel = 1f;

    public override void ItemActivate(bool used, bool buttonDown = true) => emittingGas = buttonDown;

    /// <summary>While the gas flows it drains the tank and makes the holder's drunkness rise.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        if (!emittingGas || fuel <= 0f) return;
        fuel = Mathf.Max(0f, fuel - Time.deltaTime / TankSeconds);
        if (isHeld && playerHeldBy != null)
            playerHeldBy.drunknessInertia = Mathf.Clamp(playerHeldBy.drunknessInertia + Time.deltaTime * 2f * playerHeldBy.drunknessSpeed, 0.1f, 2.5f);
    }
}

public class Terminal : MonoBehaviour
{
    /// <summary>The store's items.</summary>
    public Item[] buyableItemsList;

    /// <summary>The terminal starts before its first frame; the store is open from then on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public AnimationCurve drunknessSpeedEffect;
    public AnimationCurve drunknessSideEffect;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => Instance = this;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public GameObject HUDContainer;
    public TextMeshProUGUI weightCounter;
    public TextMeshProUGUI[] controlTipLines;
    public Image batteryMeter;
    /// <summary>Seconds of use the battery meter stands for: charge times the item's battery usage.</summary>
    public float batterySecondsLeft;
    /// <summary>The health that the health display shows.</summary>
    public int healthShown = 100;

    private void Awake() => Instance = this;

    public void UpdateHealthUI(int health, bool hurtPlayer = true) => healthShown = health;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        private const float SprintSeconds = 11f;
        private const float RefillSeconds = 8f;

        public int health = 100;
        public bool isPlayerDead;
        public bool isPlayerControlled = true;
        public bool criticallyInjured;
        public float drunkness;
        public float drunknessInertia;
        public float drunknessSpeed = 1f;
        public GrabbableObject currentlyHeldObjectServer;
        public float movementSpeed = 4.6f;
        public float jumpForce = 13f;
        public float fallValueUncapped;
        /// <summary>Paranoia, from 0 to maxInsanityLevel.</summary>
        public float insanityLevel;
        public float maxInsanityLevel = 50f;
        public bool isPlayerAlone;
        public bool isSprinting;
        public float sprintMeter = 1f;
        public Image sprintMeterUI;
        /// <summary>Speed and jump force that moving used in the last Update.</summary>
        public float speedThisFrame, jumpForceThisFrame;
        /// <summary>Stand-in for the network: this player's copy on another client.</summary>
        public PlayerControllerB copyOnOtherClient;

        /// <summary>Moves drunkness along its inertia, moves the player and updates paranoia.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            var dt = Time.deltaTime;
            drunkness = Mathf.Clamp01(drunkness + dt / 12f * drunknessSpeed * drunknessInertia);
            if (drunkness > 0f)
                drunknessInertia = Mathf.Clamp(drunknessInertia - dt / 3f * drunknessSpeed / Mathf.Clamp(Mathf.Abs(drunknessInertia), 0.2f, 1f), -2.5f, 2.5f);
            speedThisFrame = movementSpeed;
            jumpForceThisFrame = jumpForce;
            UpdateSanity();
        }

        /// <summary>Paranoia rises 1 a second while alone and drops 3 a second near the crew.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSanity()
            => insanityLevel = Mathf.Clamp(insanityLevel + (isPlayerAlone ? 1f : -3f) * Time.deltaTime, 0f, maxInsanityLevel);

        /// <summary>Drains the sprint meter while sprinting, else refills it, and shows a held battery item's charge.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LateUpdate()
        {
            var dt = Time.deltaTime;
            sprintMeter = isSprinting ? Mathf.Max(0f, sprintMeter - dt / SprintSeconds) : Mathf.Min(1f, sprintMeter + dt / RefillSeconds);
            if (sprintMeterUI != null) sprintMeterUI.fillAmount = sprintMeter;

            var hud = HUDManager.Instance;
            if (hud == null || hud.batteryMeter == null) return;
            var item = currentlyHeldObjectServer;
            var shown = item != null && item.itemProperties != null && item.itemProperties.requiresBattery && item.insertedBattery != null;
            hud.batteryMeter.gameObject.SetActive(shown);
            if (!shown) return;
            hud.batteryMeter.fillAmount = item.insertedBattery.charge;
            hud.batterySecondsLeft = item.insertedBattery.charge * item.itemProperties.batteryUsage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DamagePlayer(int damageNumber, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, bool fallDamage = false)
        {
            if (isPlayerDead) return;
            health = Mathf.Max(0, health - damageNumber);
            if (health <= 0) KillPlayer();
            else if (health < 10) MakeCriticallyInjured(true);
            if (HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(health, true);
            DamagePlayerServerRpc(damageNumber, health);
        }

        /// <summary>The server hands the call on to the other clients.</summary>
        public void DamagePlayerServerRpc(int damageNumber, int newHealthAmount)
        {
            if (copyOnOtherClient != null) copyOnOtherClient.DamageOnOtherClients(damageNumber, newHealthAmount);
        }

        /// <summary>On another client, the copy takes the damage.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DamageOnOtherClients(int damageNumber, int newHealthAmount) => health -= damageNumber;

        public void MakeCriticallyInjured(bool enable) => criticallyInjured = enable;

        public void KillPlayer()
        {
            health = 0;
            isPlayerDead = true;
        }
    }
}
