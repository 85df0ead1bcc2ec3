/*
 * While isUpgradeActive is set, eases Player.acceleration toward its Start value times
 * accelerationMultiplier and Player.boost_speed toward its Start value times boostSpeedMultiplier.
 * It also shows the boar visuals and knocks out other players it collides with. When the flag is
 * cleared, it hides the visuals once and eases both stats back to the values captured in Start.
 * Other scripts turn it on by setting isUpgradeActive, as UpgradeManager does right after adding
 * it.
 */
using UnityEngine;

public class Upgrade_Kanec : MonoBehaviour
{
    [Header("Stav Upgradu")]
    [Tooltip("Zaškrtni, když hráč sebere upgrade Kance.")]
    public bool isUpgradeActive = false;

    [Header("Propojení")]
    public Player playerScript;

    [Header("Vizuály Upgradů")]
    [Tooltip("Sem přetáhni modely pro Kance (např. těžký přední nárazník, kly, brnění).")]
    public GameObject[] boarVisuals;

    [Header("Kanec (Balanc)")]
    [Tooltip("Trest za váhu: Akcelerace je o 40% pomalejší (0.6)")]
    public float accelerationMultiplier = 0.6f;
    
    [Tooltip("Bonus pro dohánění: Boost rychlost je o 15% vyšší (1.15 - funguje jako 'Charge')")]
    public float boostSpeedMultiplier = 1.15f;

    private float originalAcceleration;
    private float originalBoostSpeed;
    /// <summary>
    /// Marks that the hidden state has been applied; it flips back to false when the visuals are
    /// shown again.
    /// </summary>
    private bool visualsUpdated = false;

    void Start()
    {
        if (playerScript == null) playerScript = GetComponent<Player>();

        if (playerScript != null)
        {
            originalAcceleration = playerScript.acceleration;
            originalBoostSpeed = playerScript.boost_speed;
        }
        
        UpdateVisuals(isUpgradeActive);
    }

    void Update()
    {
        // Without a Player, nothing is updated, not even the visuals.
        if (playerScript == null) return;

        if (!isUpgradeActive)
        {
            if (!visualsUpdated)
            {
                UpdateVisuals(false);
                visualsUpdated = true;
            }

            playerScript.acceleration = Mathf.Lerp(playerScript.acceleration, originalAcceleration, 2f * Time.deltaTime);
            playerScript.boost_speed = Mathf.Lerp(playerScript.boost_speed, originalBoostSpeed, 2f * Time.deltaTime);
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

        // Example: acceleration 10 and boost 20 give targets 6 and 23, and each frame closes
        // 2*deltaTime of the remaining gap.
        float targetAcceleration = originalAcceleration * accelerationMultiplier;
        float targetBoost = originalBoostSpeed * boostSpeedMultiplier;

        playerScript.acceleration = Mathf.Lerp(playerScript.acceleration, targetAcceleration, 2f * Time.deltaTime);
        playerScript.boost_speed = Mathf.Lerp(playerScript.boost_speed, targetBoost, 2f * Time.deltaTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Pokud nemá upgrade, nikoho nezboří
        if (!isUpgradeActive) return;

        // Zkoumáme, do čeho jsme to naboural
        Player hitPlayer = collision.gameObject.GetComponent<Player>();
        
        // Pokud jsme vjeli do jiného auta a to auto není náhodou naše, a navíc už není v knockoutu
        if (hitPlayer != null && hitPlayer != playerScript && !hitPlayer.isKnockedOut)
        {
            Debug.Log("[KANEC] BAM! Knockoutoval jsi hráče: " + collision.gameObject.name);
            // The coroutine is started on the hit Player, so it belongs to that object; the
            // isKnockedOut check above skips players already marked as knocked out.
            hitPlayer.StartCoroutine(hitPlayer.ApplyKnockout());
        }
    }

    void UpdateVisuals(bool turnOn)
    {
        if (boarVisuals == null) return;
        
        foreach (GameObject visual in boarVisuals)
        {
            if (visual != null && visual.activeSelf != turnOn)
            {
                visual.SetActive(turnOn);
            }
        }
    }
}
