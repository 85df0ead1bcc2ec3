using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows icons for current weather and for the player's active upgrade, updating the sprites only
/// when state changes.
/// </summary>
public class HUDManager : MonoBehaviour
{
    [Header("Propojení s hrou")]
    public WeatherManager weatherManager;
    [Tooltip("Sem přetáhni své auto, skript si z něj vytáhne stavy upgradů.")]
    public GameObject playerCar; 

    [Header("UI Ikonky (Image komponenty)")]
    [Tooltip("Samotný obrázek uvnitř VELKÉHO kolečka")]
    public Image upgradeImage; 
    [Tooltip("Samotný obrázek uvnitř MALÉHO kolečka")]
    public Image weatherImage; 

    [Header("Obrázky Počasí (Sprites)")]
    public Sprite iconClear;
    public Sprite iconRain;
    public Sprite iconNight;

    [Header("Obrázky Upgradů (Sprites)")]
    public Sprite iconLizard;
    public Sprite iconHound;
    public Sprite iconBoar;

    // Skripty upgradů na autě, jejichž stav sledujeme v Update()
    private Upgrade_Jesterka jesterka;
    private Upgrade_Chrt chrt;
    private Upgrade_Kanec kanec;
    
    private WeatherType lastWeather;
    /// <summary>
    /// -1 makes the first UpdateUpgradeUI call always apply, even when no upgrade is active.
    /// </summary>
    private int lastUpgradeState = -1; // -1 = zatím nenastaveno, 0 = žádný, 1-3 = různé upgrady

    void Start()
    {
        // Najdeme skripty na tvém autě
        if (playerCar != null)
        {
            jesterka = playerCar.GetComponent<Upgrade_Jesterka>();
            chrt = playerCar.GetComponent<Upgrade_Chrt>();
            kanec = playerCar.GetComponent<Upgrade_Kanec>();
        }

        // Without a WeatherManager the icon shows as clear weather.
        UpdateWeatherUI(weatherManager != null ? weatherManager.currentWeather : WeatherType.Clear);
        UpdateUpgradeUI();
    }

    void Update()
    {
        // Kontrola změny počasí (jen aktualizuje, když se svět fakt změní)
        if (weatherManager != null && weatherManager.currentWeather != lastWeather)
        {
            UpdateWeatherUI(weatherManager.currentWeather);
        }

        // Neustále kontrolujeme stav upgradů
        UpdateUpgradeUI();
    }

    private void UpdateWeatherUI(WeatherType weather)
    {
        lastWeather = weather;

        if (weatherImage == null) return;
        
        weatherImage.enabled = true; // Ikonka počasí se zobrazuje vždy

        switch (weather)
        {
            case WeatherType.Clear:
                if (iconClear != null) weatherImage.sprite = iconClear;
                break;
            case WeatherType.Rain:
                if (iconRain != null) weatherImage.sprite = iconRain;
                break;
            case WeatherType.Night:
                if (iconNight != null) weatherImage.sprite = iconNight;
                break;
        }
    }

    private void UpdateUpgradeUI()
    {
        // Zjistíme, jestli hráč něco nasbíral a zapnul
        int currentState = 0; // 0 = None
        
        // Checked in this order, so if several are active only the first one is shown.
        if (jesterka != null && jesterka.isUpgradeActive) currentState = 1; 
        else if (chrt != null && chrt.isUpgradeActive) currentState = 2;   
        else if (kanec != null && kanec.isUpgradeActive) currentState = 3; 

        // Aktualizace se spustí jenom tehdy, když se stav liší od toho v předchozím framu
        if (currentState == lastUpgradeState) return; 
        lastUpgradeState = currentState;

        // lastUpgradeState is stored first, so a missing image does not cause rechecks each frame.
        if (upgradeImage == null) return;

        // Zobrazíme ikonku aktuálního upgradu, nebo ji skryjeme
        switch (currentState)
        {
            case 0: // Hráč žádný nemá
                upgradeImage.enabled = false; 
                break;
            case 1: // Ještěrka
                upgradeImage.sprite = iconLizard;
                upgradeImage.enabled = true;
                break;
            case 2: // Chrt
                upgradeImage.sprite = iconHound;
                upgradeImage.enabled = true; 
                break;
            case 3: // Kanec
                upgradeImage.sprite = iconBoar;
                upgradeImage.enabled = true; 
                break;
        }
    }
}
