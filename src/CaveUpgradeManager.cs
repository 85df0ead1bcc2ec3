/*
 * Rolls which animal upgrade each of two caves offers and hands the result to the CaveSignManager
 * on the same GameObject. On a smart roll the current weather decides a fitting animal and an
 * unfitting one. Otherwise two different random animals are picked. The pair is then put on the
 * left and right sides in random order.
 */
using UnityEngine;

public class CaveUpgradeManager : MonoBehaviour
{
    [Header("Propojení")]
    public WeatherManager weatherManager;

    [Header("Nastavení Losování")]
    [Tooltip("Kolik % šance je, že výběr bude logický podle počasí?")]
    [Range(0, 100)]
    public int smartRollChance = 50;

    [Header("Co je zrovna v jeskyni?")]
    public UpgradeType leftCaveUpgrade;
    public UpgradeType rightCaveUpgrade;

    void Start()
    {
        // Losujeme s malým zpožděním, aby se počasí stihlo nastavit
        Invoke("RollNewUpgrades", 0.1f); 
    }

    public void RollNewUpgrades()
    {
        if (weatherManager == null) return;

        WeatherType currentWeather = weatherManager.currentWeather;
        UpgradeType logicalType = UpgradeType.None;
        UpgradeType badType = UpgradeType.None; 

        // Losování
        int roll = Random.Range(0, 100);
        // Random.Range(0, 100) returns 0..99, so smartRollChance 50 gives a 50% chance, 0 never
        // takes this branch and 100 always does.
        if (roll < smartRollChance)
        {
            // 1. CHYTRÉ losování (zkus vybrat logický na počasí)
            switch (currentWeather)
            {
                case WeatherType.Rain:
                    logicalType = UpgradeType.Lizard;
                    badType = UpgradeType.Hound;
                    break;
                case WeatherType.Night:
                    logicalType = UpgradeType.Boar;
                    badType = UpgradeType.Hound;
                    break;
                case WeatherType.Clear:
                    logicalType = UpgradeType.Hound;
                    badType = UpgradeType.Lizard;
                    // Any weather other than these three leaves both caves at None.
                    break;
            }
        }
        else
        {
            // 2. NÁHODNÉ losování
            logicalType = (UpgradeType)Random.Range(1, 4); 
            // Random.Range(1, 4) returns 1..3, which covers only the animals. The loop repeats
            // until the second pick differs from the first, so both caves never show the same
            // animal.
            do
            {
                badType = (UpgradeType)Random.Range(1, 4);
            } while (badType == logicalType); 
        }

        // 50/50 šance, která jeskyně bude vlevo a která vpravo
        if (Random.value > 0.5f)
        {
            // When Random.value is above 0.5 the fitting animal goes left; otherwise it goes
            // right.
            leftCaveUpgrade = logicalType;
            rightCaveUpgrade = badType;
        }
        else
        {
            leftCaveUpgrade = badType;
            rightCaveUpgrade = logicalType;
        }

        // Pošleme vygenerované informace do Ceduličkového manažera na tomto objektu
        CaveSignManager signs = GetComponent<CaveSignManager>();
        if (signs != null)
        {
            signs.UpdateSigns(leftCaveUpgrade, rightCaveUpgrade);
            Debug.Log("<color=green>[JESKYNĚ] Posílám povel cedulím k aktualizaci!</color>");
        }
        else
        {
            Debug.LogError("<color=red>[JESKYNĚ ERROR] Skript CaveSignController nebyl nalezen na stejném objektu!</color>");
        }
    }
}

// None = 0, zvířata 1..3 (losuje se Random.Range(1, 4))
public enum UpgradeType { None, Hound, Lizard, Boar }
