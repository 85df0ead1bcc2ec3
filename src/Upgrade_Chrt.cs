/*
 * Changes the Player's handling while the hound upgrade is on. In Start it stores the car's base
 * speed, boost and turn values, and each frame Update eases the four fields toward those values
 * scaled by the multipliers. When the upgrade is off it eases them back to the stored values. It
 * also switches the hound visuals on or off only when the state changes.
 */
using UnityEngine;

public class Upgrade_Chrt : MonoBehaviour
{
    [Header("Stav Upgradu")]
    [Tooltip("Zaškrtni, když hráč sebere upgrade Chrta.")]
    public bool isUpgradeActive = false;

    [Header("Chrt (Balanc)")]
    [Tooltip("Rychlostní bonus (1.25 = o 25% vyšší maximálka a boost)")]
    public float speedMultiplier = 1.25f; 
    [Tooltip("Trest za zatáčení (0.6 = ztratí 40% schopnosti zatáčet, pojede rovně jako tank)")]
    public float turnMultiplier = 0.6f; 

    [Header("Propojení")]
    public Player playerScript; 

    [Header("Vizuály Upgradů")]
    [Tooltip("Sem můžeš přetáhnout modely pro chrta (např. nějaké výfuky, uši, nebo plameny).")]
    public GameObject[] houndVisuals;

    /// <summary>
    /// Captured once in Start. Targets are always multiples of these, not of the current values, so
    /// effects never compound.
    /// </summary>
    private float originalMaxSpeed;
    private float originalBoostSpeed;
    private float originalTurnSpeed;
    private float originalDriftTurnSpeed;
    /// <summary>
    /// True while the visuals are in the off state. It lets UpdateVisuals run once per change
    /// instead of every frame.
    /// </summary>
    private bool visualsUpdated = false;

    void Start()
    {
        if (playerScript == null) playerScript = GetComponent<Player>();
        
        if (playerScript != null)
        {
            originalMaxSpeed = playerScript.desiredMaxSpeed;
            originalBoostSpeed = playerScript.boost_speed;
            originalTurnSpeed = playerScript.turn_speed;
            originalDriftTurnSpeed = playerScript.drift_turn_speed;
        }

        UpdateVisuals(isUpgradeActive);
    }

    void Update()
    {
        if (playerScript == null) return;

        // Pokud upgrade není aktivní -> Lerpuj vše zpět do původního stavu
        if (!isUpgradeActive)
        {
            if (!visualsUpdated)
            {
                UpdateVisuals(false);
                visualsUpdated = true;
            }
            // Even while inactive, the four fields keep being pulled back to the Start values, so
            // other code's changes to them fade out.
            playerScript.desiredMaxSpeed   = Mathf.Lerp(playerScript.desiredMaxSpeed, originalMaxSpeed, 2f * Time.deltaTime);
            playerScript.boost_speed       = Mathf.Lerp(playerScript.boost_speed, originalBoostSpeed, 2f * Time.deltaTime);
            playerScript.turn_speed        = Mathf.Lerp(playerScript.turn_speed, originalTurnSpeed, 2f * Time.deltaTime);
            playerScript.drift_turn_speed  = Mathf.Lerp(playerScript.drift_turn_speed, originalDriftTurnSpeed, 2f * Time.deltaTime);
            return;
        }

        // Upgrade je zapnutý
        if (visualsUpdated)
        {
            UpdateVisuals(true);
            visualsUpdated = false;
        }

        // For example, a base max speed of 40 with 1.25 targets 50, and a base turn speed of 100
        // with 0.6 targets 60.
        float targetMax   = originalMaxSpeed * speedMultiplier;
        float targetBoost = originalBoostSpeed * speedMultiplier;
        float targetTurn  = originalTurnSpeed * turnMultiplier; 
        float targetDrift = originalDriftTurnSpeed * turnMultiplier;

        // Lerp with 2 × deltaTime closes a part of the remaining gap each frame: at 60 fps about
        // 3.3%, so the change eases in rather than jumping.
        playerScript.desiredMaxSpeed  = Mathf.Lerp(playerScript.desiredMaxSpeed, targetMax, 2f * Time.deltaTime);
        playerScript.boost_speed      = Mathf.Lerp(playerScript.boost_speed, targetBoost, 2f * Time.deltaTime);
        playerScript.turn_speed       = Mathf.Lerp(playerScript.turn_speed, targetTurn, 2f * Time.deltaTime);
        playerScript.drift_turn_speed = Mathf.Lerp(playerScript.drift_turn_speed, targetDrift, 2f * Time.deltaTime);
    }

    private void UpdateVisuals(bool turnOn)
    {
        if (houndVisuals == null) return;

        foreach (GameObject v in houndVisuals)
        {
            // Only objects whose active state differs are switched.
            if (v != null && v.activeSelf != turnOn)
                v.SetActive(turnOn);
        }
    }
}
