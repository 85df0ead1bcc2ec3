using UnityEngine;
using System.Collections; // Důležité pro práci s tou plynulou animací!

/// <summary>
/// Cave pickup that toggles upgrade flags on the touching car, then hides its model for a cooldown.
/// </summary>
public class UpgradePicker : MonoBehaviour
{
    [Header("Propojení")]
    public CaveUpgradeManager upgradeManager;
    public bool isLeftCave; // true = levá jeskyně

    [Header("Vizuál a Efekty")]
    [Tooltip("Sem přetáhni 3D model toho upgradu, aby mohl zmizet. Musí to být Transform!")]
    public Transform visualModel; 

    [Tooltip("(Volitelné) Můžeš sem přidat Particle System (jiskry), který vybouchne při sebrání.")]
    public ParticleSystem pickupParticles; 

    [Tooltip("Sem přetáhni Audio Source, který přehraje zvuk sebrání!")]
    public AudioSource pickupSound; 

    // Proměnné pro animaci
    private Vector3 originalScale; 
    private bool isCooldown = false; 

    void Start()
    {
        if (visualModel != null)
        {
            originalScale = visualModel.localScale;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Upgrade může sebrat jen hráč nebo bot
        if (!other.CompareTag("Player") && !other.CompareTag("Bot")) return;

        if (!isCooldown)
        {
            // Which upgrade this cave grants is read at pickup time, so changes made by the cave
            // manager apply to the next pickup.
            UpgradeType upgrade = isLeftCave ? upgradeManager.leftCaveUpgrade : upgradeManager.rightCaveUpgrade;
            
            ApplyUpgradeToPlayer(other.gameObject, upgrade);

            if (pickupParticles != null) pickupParticles.Play();
            if (pickupSound != null) pickupSound.Play(); // Zde se spustí zvuk!

            // Spustíme animaci mizení a obnovu
            StartCoroutine(PickupRoutine());
        }
    }

    /// <summary>
    /// Only one of the three flag-driven upgrades stays active; upgrades without a component on the
    /// car are silently ignored.
    /// </summary>
    private void ApplyUpgradeToPlayer(GameObject playerObj, UpgradeType newUpgrade)
    {
        // Najdeme skripty dynamicky na hráčské postavě
        Upgrade_Jesterka jesterka = playerObj.GetComponent<Upgrade_Jesterka>();
        Upgrade_Chrt chrt = playerObj.GetComponent<Upgrade_Chrt>();
        Upgrade_Kanec kanec = playerObj.GetComponent<Upgrade_Kanec>();

        // Všechny je nejdříve vypneme (pro jistotu)
        if(jesterka != null) jesterka.isUpgradeActive = false;
        if(chrt != null) chrt.isUpgradeActive = false;
        if(kanec != null) kanec.isUpgradeActive = false;

        // A pak aktivujeme jen ten, který zrovna sbíráme
        switch (newUpgrade)
        {
            case UpgradeType.Lizard:
                if(jesterka != null) jesterka.isUpgradeActive = true;
                break;
            case UpgradeType.Hound:
                if(chrt != null) chrt.isUpgradeActive = true;
                break;
            case UpgradeType.Boar:
                if(kanec != null) kanec.isUpgradeActive = true;
                break;
        }
    }

    // Plynulý zánik modelu, čekání a návrat. Objekt se nikdy neničí
    IEnumerator PickupRoutine()
    {
        // Blocks further pickups for the whole shrink, wait and regrow cycle.
        isCooldown = true;

        // 1. Schování modelu s rychlým smrštěním
        if (visualModel != null) 
        {
            float t = 0f;
            while (t < 1f)
            {
                // Speed 12 shrinks the model in about 1/12 s; t can overshoot 1, which Lerp
                // clamps.
                t += Time.deltaTime * 12f;
                visualModel.localScale = Vector3.Lerp(originalScale, Vector3.zero, t);
                yield return null; // Čeká na další frame
            }
            visualModel.gameObject.SetActive(false);
        }

        // 2. Čekání dle času
        yield return new WaitForSeconds(3f);

        // 3. Obnova modelu s plynulým nárůstem (SmoothStep)
        if (visualModel != null)
        {
            visualModel.gameObject.SetActive(true);
            
            float t = 0f;
            while (t < 1f)
            {
                // Speed 5 regrows in about 0.2 s; tCurve is the smoothstep curve 3t² − 2t³.
                t += Time.deltaTime * 5f;
                // matematická funkce třetího řádu pro příjemný animační "dopad":
                float tCurve = t * t * (3f - 2f * t); 

                visualModel.localScale = Vector3.Lerp(Vector3.zero, originalScale, tCurve);
                yield return null;
            }
            // The last frame may overshoot t = 1, so the exact scale is forced.
            visualModel.localScale = originalScale; // ujistíme se na 100%
        }

        isCooldown = false;
    }
}
