/*
 * Runs the race flow. It starts with vehicles frozen, then a 3-2-1 countdown enables them and
 * starts the AnalogClock. After that, every TrackTrigger crossing goes through OnRacerCrossed,
 * which keeps each Player's checkpoint, lap and finish state. Every frame it rescores unfinished
 * racers and shows the player's place. When the player finishes, the results panel appears and is
 * redrawn as bots finish. HitCheckpoint and HitFinishLine keep a separate single lap count in this
 * manager's own fields.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System.Linq;
using System.Collections.Generic;

public class StartManager : MonoBehaviour
{
    [Header("Závodní Data")]
    public int currentLap = 1;
    public int totalCheckpointsOnTrack = 3;

    [Header("Nastavení Závodu")]
    public int maxLaps = 3;

    [Tooltip("Přetáhni sem postupně objekty Checkpoint 1, 2... a nakonec cíl!")]
    public Transform[] checkpointPositions;

    [Header("UI a Odpočet")]
    public GameObject startScreenPanel;
    public TextMeshProUGUI countdownText;
    public AnalogClock analogClock;
    public TextMeshProUGUI positionText;

    [Header("Propojení")]
    public Player playerScript;
    [Tooltip("Sem přetáhni všechny boty ze scény (jejich skript Player)")]
    public Player[] botScripts;
    public GameAudioManager audioManager;
    public CaveUpgradeManager caveManager;

    /// <summary>
    /// Next checkpoint index expected by HitCheckpoint; it starts at 1 and is reset to 1 after a
    /// counted lap.
    /// </summary>
    private int nextCheckpointToHit = 1;

    private bool canFinishLap = false;
    private bool isCountdownStarted = false;
    /// <summary>
    /// Counts finishers, so the first one gets place 1.
    /// </summary>
    private int currentFinishPosition = 0;
    private bool raceFinished = false;

    [Header("UI Výsledky")]
    public GameObject resultsPanel;
    public TextMeshProUGUI resultsListText;

    void Start()
    {
        if (startScreenPanel != null)
        {
            startScreenPanel.transform.SetAsLastSibling();
            startScreenPanel.SetActive(true);
        }
        
        if (countdownText != null)
            countdownText.gameObject.SetActive(false);
        
        // Vypnutí ovládání všech vozidel před startem
        if (playerScript != null)
            playerScript.enabled = false;
        
        foreach (Player b in botScripts)
        {
            if (b != null)
                b.enabled = false;
        }
        
        // Hudba na začátku nehraje
        if (audioManager != null && audioManager.musicSource != null)
        {
            audioManager.musicSource.Stop();
        }
    }

    public void OnRacerCrossed(Player racer, TrackTrigger.TriggerType type, int index)
    {
        // Once the player has finished, the player's crossings are ignored. Bots are still
        // processed so they can finish and be placed.
        if (raceFinished && !racer.isBot) return;

        if (type == TrackTrigger.TriggerType.Checkpoint)
        {
            // Checkpoint se započítá jen ve správném pořadí
            if (index == racer.lastCheckpoint + 1)
            {
                // Only the next index in order counts. With lastCheckpoint 1, crossing checkpoint
                // 3 does nothing, while checkpoint 2 is accepted.
                racer.lastCheckpoint = index;
                if(!racer.isBot) Debug.Log($"<color=green>Hráč projel CP {index}</color>");
            }
        }
        else if (type == TrackTrigger.TriggerType.FinishLine)
        {
            // Kolo se započítá jen tehdy, když závodník projel všechny checkpointy
            if (racer.lastCheckpoint >= totalCheckpointsOnTrack)
            {
                racer.currentLap++;
                // Resetting to 0 makes the next lap start again from checkpoint 1.
                racer.lastCheckpoint = 0;
                
                // With maxLaps 3, the racer finishes on the crossing that makes currentLap 4.
                if (racer.currentLap > maxLaps)
                {
                    currentFinishPosition++;
                    // The first finisher gets 9,000,000 and the second 8,000,000. These are far
                    // above live scores, which are about lap × 10000, so finishers sort ahead of
                    // anyone still racing, in the order they finished.
                    racer.raceScore = 10000000f - (currentFinishPosition * 1000000f);
                    
                    if(analogClock != null)
                    {
                        racer.finalRaceTime = analogClock.GetFormattedTime();
                    }

                    if(!racer.isBot)
                    {
                        StartCoroutine(FinishRaceRoutine());
                    }
                    else
                    {
                        // A finished bot stops driving. The results list is refreshed only when
                        // the panel is already showing.
                        racer.enabled = false;
                        if(resultsPanel != null && resultsPanel.activeSelf)
                        {
                            UpdateResultsUI();
                        }
                    }
                }
                
                // Nové upgrady v jeskyních losujeme jen u hráče
                if(!racer.isBot && !raceFinished && caveManager != null) 
                {
                    // StartCoroutine runs FinishRaceRoutine up to its first yield at once, so on
                    // the player's final crossing raceFinished is already true and no new roll
                    // happens.
                    caveManager.RollNewUpgrades();
                }
            }
        }
    }

    void Update()
    {
        // Debug spuštění
        if (!isCountdownStarted && Input.GetKeyDown(KeyCode.Return))
        {
            StartCoroutine(StartRaceSequence());
        }

        // Places are recalculated every frame, both before and during the race.
        CalculatePositions();
    }

    // Hlavní mechanika umístění na živo
    private void CalculatePositions()
    {
        List<Player> racers = new List<Player>();
        racers.Add(playerScript);
        racers.AddRange(botScripts);

        foreach (var racer in racers)
        {
            if(racer == null) continue;
            
            // Pokud dojel, tak už nezkoumáme vzdálenost
            if (racer.currentLap > maxLaps) continue;

            float distFactor = 0f;
            int targetCp = racer.lastCheckpoint;

            if (checkpointPositions != null && targetCp < checkpointPositions.Length && checkpointPositions[targetCp] != null)
            {
                // checkpointPositions is indexed by lastCheckpoint, so after checkpoint 1 the
                // distance is measured to element 1. Without a valid entry the distance stays 0.
                distFactor = Vector3.Distance(racer.transform.position, checkpointPositions[targetCp].position);
            }

            // Vzorec pro závodní body: Kolo * velké číslo + CP * střední číslo - vzdálenost do dalšího CP
            racer.raceScore = (racer.currentLap * 10000f) + (racer.lastCheckpoint * 1000f) - distFactor;
        }

        // Řazení podle nejvyšších skóre
        racers = racers.Where(r => r != null).OrderByDescending(r => r.raceScore).ToList();

        // A null playerScript is removed by the filter, IndexOf returns -1 and the text shows 0th.
        int myPos = racers.IndexOf(playerScript) + 1;

        if(positionText != null)
        {
            string suffix = "th";
            if (myPos == 1) suffix = "st";
            else if (myPos == 2) suffix = "nd";
            else if (myPos == 3) suffix = "rd";

            positionText.text = $"{myPos}{suffix}";
        }
    }

    IEnumerator StartRaceSequence()
    {
        isCountdownStarted = true;
        if (startScreenPanel != null) startScreenPanel.SetActive(false);
        if (countdownText != null) countdownText.gameObject.SetActive(true);

        // Counts 3, 2, 1 with a beep each second, so GO appears about 3 s after the sequence
        // starts.
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            if(audioManager != null)
            {
                audioManager.PlayBeep();
            }
            yield return new WaitForSeconds(1f);
        }

        countdownText.text = "GO!";
        if(audioManager != null)
        {
            audioManager.PlayGo();
            audioManager.PlayMusic();
        }

        // Zapínání motorů
        if (playerScript != null) playerScript.enabled = true;
        foreach (Player b in botScripts)
        {
            if (b != null) b.enabled = true;
        }

        if (analogClock != null)
        {
            // The race clock starts at GO, together with enabling the vehicles.
            analogClock.StartClock();
        }

        yield return new WaitForSeconds(1f);
        if (countdownText != null) countdownText.gameObject.SetActive(false);
    }

    // Logika pro Checkpoint
    public void HitCheckpoint(int index)
    {
        // Checkpoints must come in order. With totalCheckpointsOnTrack 3, hitting 1, 2 and 3
        // pushes the expected index to 4 and unlocks the finish line.
        if (index == nextCheckpointToHit)
        {
            Debug.Log($"<color=green>Projet CP {index}</color>");
            nextCheckpointToHit++;
            
            if (nextCheckpointToHit > totalCheckpointsOnTrack)
            {
                canFinishLap = true;
                Debug.Log("<color=cyan>Můžeš do cíle!</color>");
            }
        }
    }

    // Logika pro Cílovou čáru (Vedlejší kanál)
    public void HitFinishLine()
    {
        if (canFinishLap)
        {
            // This changes the manager's own currentLap field, not the per-racer lap count used by
            // OnRacerCrossed.
            currentLap++;
            canFinishLap = false;
            nextCheckpointToHit = 1;
            Debug.Log($"<color=gold>KOLO DOKONČENO! Kolo: {currentLap}</color>");
            
            if (caveManager != null)
            {
                caveManager.RollNewUpgrades();
            }
        }
        else
        {
            Debug.Log("<color=red>Podvodníku! Nemáš projeté všechny checkpointy.</color>");
        }
    }
    
    // CÍLOVÁ ČÁRA A VÝSLEDKOVÁ TABULE
    IEnumerator FinishRaceRoutine()
    {
        // Set first so that later player crossings are ignored in OnRacerCrossed.
        raceFinished = true;
        
        // Hráč po dojetí přestane ovládat auto, boti jedou dál
        if(playerScript != null) playerScript.enabled = false;
                
        // Počkáme trochu, ať si hráč dojede v klidu (např. 2 sekundy)
        yield return new WaitForSeconds(2f);

        if(resultsPanel != null)
        {
            // Putting the panel last among its siblings makes it draw on top of the other UI.
            resultsPanel.transform.SetAsLastSibling();
            resultsPanel.SetActive(true);
        }

        UpdateResultsUI();
    }

    public void UpdateResultsUI()
    {
        if(resultsListText != null)
        {
            string tableText = "";
            List<Player> leaderboard = new List<Player> { playerScript };
            leaderboard.AddRange(botScripts);
            // Null entries in botScripts are left out.
            leaderboard = leaderboard.Where(r => r != null).OrderByDescending(r => r.raceScore).ToList();

            for(int i = 0; i < leaderboard.Count; i++)
            {
                // The <pos=70%> TextMeshPro tag moves the time to 70% of the line width. Every
                // entry is followed by a blank line.
                tableText += $"{i+1}. {leaderboard[i].playerName} <pos=70%>{leaderboard[i].finalRaceTime}\n\n";
            }
            resultsListText.text = tableText;
        }
    }
}
