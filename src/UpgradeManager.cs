/*
 * Stores an upgrade picked up earlier and turns it into the active one when the car leaves a
 * trigger tagged 2DZone, by adding the matching upgrade component. SetPendingUpgrade only records
 * the choice. OnTriggerExit consumes it once, and ApplyUpgrade destroys the previously added
 * component before adding the new one, so currentUpgradeScript tracks one component at a time.
 * Leaving the zone also sets the Player's current speed to its current maximum, whether or not an
 * upgrade was pending.
 */
using UnityEngine;
using TMPro;

public class UpgradeManager : MonoBehaviour
{
    public enum UpgradeType { Nic, Chrt, Jesterka, Kanec, Ptak, Drak }
    
    [Header("Aktuální stav")]
    public UpgradeType pendingUpgrade = UpgradeType.Nic; // Přestřelené z jeskyně
    public UpgradeType activeUpgrade = UpgradeType.Nic;  // Zrovna v 2D fázi

    [Header("UI a Reference")]
    public TextMeshProUGUI uiUpgradeText;

    [Header("Pro Draka (Kanon)")]
    public GameObject barrelPrefab;
    public Transform shootPoint;

    /// <summary>
    /// Last component added by ApplyUpgrade, kept so the next upgrade can remove it.
    /// </summary>
    private MonoBehaviour currentUpgradeScript;

    public void SetPendingUpgrade(UpgradeType type)
    {
        pendingUpgrade = type;
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("2DZone"))
        {
            if (pendingUpgrade != UpgradeType.Nic)
            {
                ApplyUpgrade(pendingUpgrade);
                // Cleared after use, so leaving the zone again without a new pickup leaves the
                // active upgrade unchanged.
                pendingUpgrade = UpgradeType.Nic;
            }
            
            // Nastavíme aktuální rychlost na maximální rychlost
            Player p = GetComponent<Player>();
            if (p != null) p.current_speed = p.current_max_speed;
        }
    }

    private void ApplyUpgrade(UpgradeType type)
    {
        // Smažeme stávající skript
        if (currentUpgradeScript != null)
        {
            // Destroy takes effect at the end of the frame, so the old and new components coexist
            // until then.
            Destroy(currentUpgradeScript);
        }

        activeUpgrade = type;
        if (uiUpgradeText != null)
        {
            uiUpgradeText.text = type.ToString();
        }

        switch(type)
        {
            case UpgradeType.Chrt:
                currentUpgradeScript = gameObject.AddComponent<Upgrade_Chrt>();
                ((Upgrade_Chrt)currentUpgradeScript).isUpgradeActive = true;
                break;
            case UpgradeType.Jesterka:
                currentUpgradeScript = gameObject.AddComponent<Upgrade_Jesterka>();
                ((Upgrade_Jesterka)currentUpgradeScript).isUpgradeActive = true;
                break;
            case UpgradeType.Kanec:
                currentUpgradeScript = gameObject.AddComponent<Upgrade_Kanec>();
                ((Upgrade_Kanec)currentUpgradeScript).isUpgradeActive = true;
                break;
            case UpgradeType.Ptak:
                currentUpgradeScript = gameObject.AddComponent<Upgrade_Ptak>();
                break;
            case UpgradeType.Drak:
                currentUpgradeScript = gameObject.AddComponent<Upgrade_Drak>();
                break;
        }
    }
}
