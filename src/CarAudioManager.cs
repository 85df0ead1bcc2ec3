using UnityEngine;

public class CarAudioManager : MonoBehaviour
{
    [Header("Propojení")]
    public Player playerScript; // Načíst data z tvého existujícího skriptu

    [Header("Audio Zdroje")]
    public AudioSource engineSource; // Kanál pro motor
    public AudioSource driftSource;  // Kanál pro smyk / kartáče

    [Header("Nastavení Motoru")]
    public float minEnginePitch = 0.8f; // Výška tónu na stání
    public float maxEnginePitch = 2.0f; // Výška tónu na max rychlosti
    public float speedForMaxPitch = 80f; // Rychlost, při které změříš Max Pitch

    [Header("Nastavení Driftu")]
    [Range(0f, 1f)]
    public float maxDriftVolume = 0.7f;
    [Tooltip("Jak rychle zvuk naběhne a zmizí (vyšší číslo = rychlejší reakce)")]
    public float driftFadeSpeed = 12f;
    [Tooltip("Minimální rychlost, při které už pískají gumy")]
    public float minDriftSpeed = 15f;

    void Start()
    {
        // Pokud jsi nepřetáhl script, najde si ho sám na objektu auta
        if (playerScript == null)
            playerScript = GetComponent<Player>();

        // Pojistka: pokud někdo zapomněl zvuk spustit v inspektoru
        if (engineSource != null && !engineSource.isPlaying)
            engineSource.Play();

        if (driftSource != null)
        {
            driftSource.volume = 0f;
            if (!driftSource.isPlaying)
                driftSource.Play();
        }
    }

    void Update()
    {
        if (playerScript == null) return;

        HandleEngineSound();
        HandleDriftSound();
    }

    void HandleEngineSound()
    {
        if (engineSource == null) return;

        // Převedeme absolutní rychlost na hodnotu 0 až 1 pomocí našeho limitu
        float speedRatio = Mathf.Abs(playerScript.current_speed) / speedForMaxPitch;
        speedRatio = Mathf.Clamp01(speedRatio);

        // Vypočítáme cílový pitch
        float targetPitch = Mathf.Lerp(minEnginePitch, maxEnginePitch, speedRatio);
        
        // Plynule to upravíme (abychom neměli "stupeňovité" skoky v motoru)
        engineSource.pitch = Mathf.Lerp(engineSource.pitch, targetPitch, Time.deltaTime * 5f);
    }

    void HandleDriftSound()
    {
        if (driftSource == null) return;

        float targetVolume = 0f;
        float currentSpeed = Mathf.Abs(playerScript.current_speed);
        float hInput = Mathf.Abs(playerScript.hInput);

        // Podmínka pro začátek smyku: Držíš tlačítko + Jsi na zemi + Jsi dostatečně rychlý + Zatáčíš
        if (Input.GetKey(playerScript.driftKey) && playerScript.isGrounded && currentSpeed > minDriftSpeed && hInput > 0.1f)
        {
            // Hlasitost je vyšší, čím víc otočíš volantem
            targetVolume = maxDriftVolume * hInput;

            // Dynamický pitch: Čím větší máš rychlost v rámci driftu, tím vyšší tón
            float speedRatio = currentSpeed / playerScript.desiredMaxSpeed;
            float targetDriftPitch = Mathf.Lerp(0.85f, 1.25f, speedRatio);
            driftSource.pitch = Mathf.Lerp(driftSource.pitch, targetDriftPitch, Time.deltaTime * 10f);
        }

        // Tady se děje ono magické prolínání zvuku na začátku a na konci driftu
        driftSource.volume = Mathf.Lerp(driftSource.volume, targetVolume, Time.deltaTime * driftFadeSpeed);
    }
}
