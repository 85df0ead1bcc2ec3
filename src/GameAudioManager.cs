/*
 * Plays weather ambience, countdown sounds and the main theme through three AudioSources. Start
 * keeps the music stopped and starts the ambient clip for the current weather at full volume at
 * once. Update polls WeatherManager and, on a change, runs a coroutine that fades the old clip
 * out, swaps clips and fades the new one in. Only one fade runs at a time. PlayBeep, PlayGo and
 * PlayMusic are public calls for countdown code.
 */
using UnityEngine;
using System.Collections;

public class GameAudioManager : MonoBehaviour
{
    [Header("Propojení")]
    public WeatherManager weatherManager;

    [Header("Audio Kanály (Audio Sources)")]
    [Tooltip("Kanál pro hlavní hudbu (Theme)")]
    public AudioSource musicSource;
    [Tooltip("Kanál pro zvuky počasí a prostředí")]
    public AudioSource ambientSource;
    [Tooltip("Kanál pro systémové zvuky (Odpočet)")]
    public AudioSource sfxSource;

    [Header("Zvuky Počasí")]
    public AudioClip clearAmbient;
    public AudioClip nightAmbient;
    public AudioClip rainAmbient;

    [Header("Zvuky Odpočtu")]
    public AudioClip beepSound; // Zvuk pro "3, 2, 1"
    public AudioClip goSound;   // Zvuk pro "GO!" (nebo klakson)

    [Tooltip("Jak rychle se prolnou zvuky při změně počasí")]
    public float ambientFadeSpeed = 1.5f;
    [Range(0f, 1f)]
    public float maxAmbientVolume = 0.8f;

    private WeatherType lastWeather;
    private Coroutine ambientFadeCoroutine;

    void Start()
    {
        // Hlavní hudba je na začátku ztlumená a čeká na odpočet
        if (musicSource != null)
        {
            // Music stays stopped until PlayMusic is called. Loop is set here so the theme repeats
            // once started.
            musicSource.Stop();
            musicSource.loop = true;
        }

        // Nastavíme první ambient podle počasí
        if (weatherManager != null)
        {
            // lastWeather is the reference that Update compares against to detect a change.
            lastWeather = weatherManager.currentWeather;
            PlayAmbient(GetAmbientForWeather(lastWeather), true);
        }
    }

    void Update()
    {
        // Detekce změny počasí
        if (weatherManager != null && weatherManager.currentWeather != lastWeather)
        {
            lastWeather = weatherManager.currentWeather;
            AudioClip newClip = GetAmbientForWeather(lastWeather);
            PlayAmbient(newClip, false);
        }
    }

    /// <summary>
    /// Any weather not listed falls back to the clear clip.
    /// </summary>
    AudioClip GetAmbientForWeather(WeatherType weather)
    {
        switch (weather)
        {
            case WeatherType.Clear: return clearAmbient;
            case WeatherType.Night: return nightAmbient;
            case WeatherType.Rain: return rainAmbient;
            default: return clearAmbient;
        }
    }

    void PlayAmbient(AudioClip newClip, bool instant)
    {
        // A missing clip leaves the previous ambience playing. Because Update has already stored
        // the new weather, it will not retry.
        if (ambientSource == null || newClip == null) return;
        
        // A running fade is stopped so two coroutines never push the volume in opposite
        // directions. The new fade continues from the current volume.
        if (ambientFadeCoroutine != null) StopCoroutine(ambientFadeCoroutine);

        if (instant)
        {
            ambientSource.clip = newClip;
            ambientSource.volume = maxAmbientVolume;
            ambientSource.loop = true;
            ambientSource.Play();
        }
        else
        {
            // Plynulý přechod mezi zvuky počasí
            ambientFadeCoroutine = StartCoroutine(FadeToNewAmbient(newClip));
        }
    }

    IEnumerator FadeToNewAmbient(AudioClip newClip)
    {
        // 1. Ztlumit starý
        while (ambientSource.volume > 0)
        {
            // Volume changes by ambientFadeSpeed per second, so fading 0.8 at 1.5/s takes about
            // 0.53 s for each half of the swap.
            ambientSource.volume -= Time.deltaTime * ambientFadeSpeed;
            yield return null;
        }

        // 2. Změnit clip
        ambientSource.clip = newClip;
        // Play restarts the source from the start of the new clip.
        ambientSource.Play();

        // 3. Plynule zesílit nový na cílovou hlasitost
        while (ambientSource.volume < maxAmbientVolume)
        {
            ambientSource.volume += Time.deltaTime * ambientFadeSpeed;
            yield return null;
        }
    }

    // ==========================================
    // API PRO COUNTDOWN A HUDBU
    // ==========================================
    public void PlayBeep()
    {
        // PlayOneShot lets successive beeps overlap instead of cutting each other off.
        if (sfxSource != null && beepSound != null) sfxSource.PlayOneShot(beepSound);
    }

    public void PlayGo()
    {
        if (sfxSource != null && goSound != null) sfxSource.PlayOneShot(goSound);
    }

    public void PlayMusic()
    {
        // The isPlaying check makes repeat calls harmless instead of restarting the theme.
        if (musicSource != null && !musicSource.isPlaying)
        {
            musicSource.Play();
            Debug.Log("Hudba byla spuštěna po odpočtu!");
        }
    }
}
