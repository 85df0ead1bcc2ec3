/*
 * In rain, cuts the car's normal and drift grip by easing them toward their Start values times the
 * rain multipliers, and eases them back otherwise. Bots and cars with ignoreRainEffects set keep
 * full grip.
 */
using UnityEngine;

public class WeatherPhysicsHandler : MonoBehaviour
{
    [Header("Propojení")]
    public WeatherManager weatherManager;
    public Player playerScript;

    [Header("Síla Klouzání v Dešti")]
    public float rainNormalGripMultiplier = 0.33f;
    public float rainDriftGripMultiplier = 0.4f;

    [Header("Komunikace s Upgrady")]
    [Tooltip("Pokud to jiný skript (např. Ještěrka) zaškrtne, auto v dešti neklouže.")]
    public bool ignoreRainEffects = false;

    private float originalNormalGrip;
    private float originalDriftGrip;

    void Start()
    {
        if (playerScript == null) playerScript = GetComponent<Player>();

        if (playerScript != null)
        {
            originalNormalGrip = playerScript.normal_grip;
            originalDriftGrip = playerScript.drift_grip;
        }
    }

    void Update()
    {
        if (weatherManager == null || playerScript == null) return;

        float targetNormalGrip = originalNormalGrip;
        float targetDriftGrip = originalDriftGrip;

        // Boti a auta s upgradem v dešti nekloužou
        if (weatherManager.currentWeather == WeatherType.Rain && !ignoreRainEffects && !playerScript.isBot)
        {
            // Example: a normal grip of 3 and a drift grip of 2 become 0.99 and 0.8.
            targetNormalGrip = originalNormalGrip * rainNormalGripMultiplier;
            targetDriftGrip = originalDriftGrip * rainDriftGripMultiplier;
        }

        // Lerp with 2*deltaTime closes about 3% of the remaining gap per frame at 60 fps, so grip
        // fades in and out over a couple of seconds.
        playerScript.normal_grip = Mathf.Lerp(playerScript.normal_grip, targetNormalGrip, 2f * Time.deltaTime);
        playerScript.drift_grip = Mathf.Lerp(playerScript.drift_grip, targetDriftGrip, 2f * Time.deltaTime);
    }
}
