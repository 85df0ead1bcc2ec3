/*
 * While isUpgradeActive is set, gives the car a weather-dependent top speed. In rain the target is
 * originalMaxSpeed times rainSpeedMultiplier, and rain grip loss is switched off through
 * WeatherPhysicsHandler.ignoreRainEffects; otherwise the target is originalMaxSpeed times
 * drySpeedMultiplier. Player.desiredMaxSpeed is eased toward the target every frame. When the flag
 * is cleared, the spikes are hidden, the rain flag is released and the speed eases back to the
 * baseline read in Start.
 */
using UnityEngine;

public class Upgrade_Jesterka : MonoBehaviour
{
    [Header("Stav Upgradu")]
    [Tooltip("Zaškrtni, když hráč sebere upgrade Ještěrky.")]
    public bool isUpgradeActive = false;

    [Header("Propojení")]
    public WeatherManager weatherManager;
    public Player playerScript;
    public WeatherPhysicsHandler weatherPhysics;

    [Header("Vizuály Upgradů")]
    [Tooltip("Sem přetáhni ty 4 objekty ostnů na kolech.")]
    public GameObject[] wheelSpikes;

    [Header("Ještěrka (Rychlostní Balanc)")]
    public float drySpeedMultiplier = 0.92f; // Na suchu je o 8% pomalejší
    public float rainSpeedMultiplier = 1.10f; // V dešti je o 10% rychlejší

    private float originalMaxSpeed;
    /// <summary>
    /// True once the inactive state (spikes hidden, rain flag cleared) has been applied, so that
    /// work runs once per switch rather than every frame.
    /// </summary>
    private bool visualsUpdated = false;

    void Start()
    {
        if (playerScript == null) playerScript = GetComponent<Player>();
        if (weatherPhysics == null) weatherPhysics = GetComponent<WeatherPhysicsHandler>();

        if (playerScript != null)
        {
            originalMaxSpeed = playerScript.desiredMaxSpeed;
        }

        UpdateVisuals(isUpgradeActive);
    }

    void Update()
    {
        if (!isUpgradeActive)
        {
            if (!visualsUpdated)
            {
                UpdateVisuals(false);
                
                if (weatherPhysics != null)
                {
                    weatherPhysics.ignoreRainEffects = false;
                }
                visualsUpdated = true;
            }
            
            if (playerScript != null)
            {
                playerScript.desiredMaxSpeed = Mathf.Lerp(playerScript.desiredMaxSpeed, originalMaxSpeed, 2f * Time.deltaTime);
            }
            return;
        }
        else
        {
            if (visualsUpdated)
            {
                UpdateVisuals(true);
                visualsUpdated = false;
            }
        }

        if (weatherManager == null || playerScript == null) return;

        // Example: a baseline of 30 gives 33 in rain and 27.6 otherwise. The easing below closes
        // about 3% of the remaining gap per frame at 60 fps, so changes glide in over a couple of
        // seconds.
        float targetMaxSpeed = originalMaxSpeed;

        if (weatherManager.currentWeather == WeatherType.Rain)
        {
            if (weatherPhysics != null) weatherPhysics.ignoreRainEffects = true;
            targetMaxSpeed = originalMaxSpeed * rainSpeedMultiplier;
        }
        else
        {
            if (weatherPhysics != null) weatherPhysics.ignoreRainEffects = false;
            targetMaxSpeed = originalMaxSpeed * drySpeedMultiplier;
        }

        playerScript.desiredMaxSpeed = Mathf.Lerp(playerScript.desiredMaxSpeed, targetMaxSpeed, 2f * Time.deltaTime);
    }

    void UpdateVisuals(bool turnOn)
    {
        if (wheelSpikes == null) return;
        
        foreach (GameObject spike in wheelSpikes)
        {
            if (spike != null && spike.activeSelf != turnOn)
            {
                spike.SetActive(turnOn);
            }
        }
    }
}
