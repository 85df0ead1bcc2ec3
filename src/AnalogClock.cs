/*
 * Runs a UI clock face while the clock is running. Each frame, Update advances an elapsed-time
 * counter and turns the seconds and minutes hands from it. It also sets the lap hand from the
 * linked StartManager's player lap and spins the gears. StartClock resets and starts the counter,
 * and GetFormattedTime turns the same counter into mm:ss.hh text.
 */
using UnityEngine;

// ==========================================
// ANALOGOVÉ HODINY A MECHANIKA (UI)
// ==========================================
public class AnalogClock : MonoBehaviour
{
    [Header("Propojení")]
    public StartManager raceManager; 
    
    [Header("UI Ručičky")]
    public RectTransform minutesHand;   
    public RectTransform secondsHand;   
    public RectTransform lapsHand;      

    [Header("Mechanika (Ozubená kola)")]
    [Tooltip("Přetáhni sem všechna ozubená kola. Skript je bude automaticky točit proti sobě!")]
    public RectTransform[] gears;       
    
    public float gearSpeed = 30f;       

    public bool isRunning = false;
    /// <summary>
    /// Elapsed seconds since StartClock. It only advances while isRunning is set and raceManager is
    /// assigned.
    /// </summary>
    private float localTime = 0f;       

    void Update()
    {
        // Without a raceManager nothing moves, even after StartClock.
        if (raceManager == null) return;

        if (isRunning)
        {
            localTime += Time.deltaTime;
            
            // -6 degrees per second is one full turn every 60 s. The negative Z angle makes the
            // hand turn clockwise.
            float secondsAngle = localTime * -6f;
            if (secondsHand != null)
                secondsHand.localRotation = Quaternion.Euler(0, 0, secondsAngle);

            // -0.5 degrees per second is one full turn every 720 s, so the hand goes round once in
            // 12 minutes.
            float minutesAngle = localTime * -0.5f; 
            if (minutesHand != null)
                minutesHand.localRotation = Quaternion.Euler(0, 0, minutesAngle);

            if (raceManager != null && raceManager.playerScript != null)
            {
                // Lap 1 gives 0°, lap 2 gives -120° and lap 3 gives -240°, splitting the dial into
                // thirds.
                float targetLapAngle = (raceManager.playerScript.currentLap - 1) * -120f;
                if (lapsHand != null)
                    lapsHand.localRotation = Quaternion.Euler(0, 0, targetLapAngle);
            }

            // Rotace soukolí (Sudá kola jedním směrem, lichá opačným)
            for (int i = 0; i < gears.Length; i++)
            {
                if (gears[i] != null)
                {
                    // Even-indexed gears turn one way and odd-indexed ones the other, so
                    // neighbouring entries counter-rotate at gearSpeed degrees per second.
                    float direction = (i % 2 == 0) ? 1f : -1f; 
                    gears[i].Rotate(0, 0, gearSpeed * direction * Time.deltaTime);
                }
            }
        }
    }

    public void StartClock()
    {
        localTime = 0f;
        isRunning = true;
    }

    public string GetFormattedTime()
    {
        int minutes = Mathf.FloorToInt(localTime / 60f);
        int seconds = Mathf.FloorToInt(localTime % 60f);
        // For example, 75.468 s gives minutes 1, seconds 15 and hundredths floor(7546.8 % 100) =
        // 46, which formats as 01:15.46.
        int hundredths = Mathf.FloorToInt((localTime * 100f) % 100f);
        
        return string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, hundredths);
    }
}
