/*
 * Cycles the scene between clear, rain and night. A looping coroutine waits a random time, then
 * picks rain or night from clear, or returns to clear from either event. ChangeWeather works out
 * the target sky angle, light intensity, post-exposure and floor smoothness, then starts one
 * coroutine that eases them together over transitionTime. Start records the light and exposure
 * values that clear weather returns to. Rain effects stop when heading to a dry state and play
 * only after a rain transition ends, and other components read currentWeather.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering; 
using UnityEngine.Rendering.Universal;
using UnityEngine.VFX; 

public class WeatherManager : MonoBehaviour
{
    [Header("Aktuální Počasí")]
    public WeatherType currentWeather = WeatherType.Clear;

    [Header("3D Koule (Skydome)")]
    public Transform skyObject;          
    public MeshRenderer sphereRenderer;  

    [Header("Materiály (Dva samostatné)")]
    public Material clearRainMat; // Tvůj M_SkyDome_ClearRain
    public Material clearNightMat; // Tvůj M_SkyDome_ClearNight

    [Header("Nastavení Rotace")]
    public RotationAxis axisOfRotation; 

    [Header("Vizuály & Mokrá Podlaha")]
    public Light mainLight; 
    [Tooltip("Sem přetáhni déšť od hráče, bota a všechny další, co chceš vypínat/zapínat.")]
    public VisualEffect[] allRainVFX;
    public Material floorMaterial;  

    [Header("Zatmavení (Post-Processing Volume)")]
    public Volume globalVolume;      
    /// <summary>
    /// Filled from the volume profile in Start; stays null if the profile has no Color Adjustments
    /// override, and then exposure is left untouched and originalExposure stays 0.
    /// </summary>
    private ColorAdjustments colorAdjustments; 
    private float originalLightIntensity;
    /// <summary>
    /// Sky angle along axisOfRotation in degrees, kept separately so a new transition starts from
    /// where the last one stopped, even midway.
    /// </summary>
    private float currentSkyAngle; 
    private float originalExposure;

    public float transitionTime = 5f;
    [Header("Časování Eventů (vteřiny)")]
    public float minEventDuration = 40f; 
    public float maxEventDuration = 80f; 

    void Start()
    {
        // 1. ZÁZNAM PŮVODNÍHO NASTAVENÍ
        currentWeather = WeatherType.Clear;
        
        if (mainLight != null) originalLightIntensity = mainLight.intensity;

        if (globalVolume != null && globalVolume.profile.TryGet(out colorAdjustments))
        {
            originalExposure = colorAdjustments.postExposure.value;
        }

        // VYPNUTÍ KALUŽÍ
        if (floorMaterial != null && floorMaterial.HasProperty("_Smoothness"))
        {
            floorMaterial.SetFloat("_Smoothness", 0f);
        }

        // 2. NASTAVENÍ VÝCHOZÍHO NEBE
        currentSkyAngle = 0f;
        if (skyObject != null) 
        {
            skyObject.localRotation = Quaternion.Euler(Vector3.zero);
        }

        // Nastavení startovní bezdeštné čisté oblohy
        if (sphereRenderer != null)
        {
            if (clearNightMat != null)
            {
                sphereRenderer.sharedMaterial = clearNightMat;
            }
            if (clearRainMat != null)
            {
                sphereRenderer.sharedMaterial = clearRainMat; 
            }
            sphereRenderer.sharedMaterial = clearRainMat;
        }
        
        // TICHÁ SIMULACE VFX (Aby padala první kapka dole u země)
        foreach (VisualEffect vfx in allRainVFX)
        {
            if (vfx != null)
            {
                vfx.Play();
                vfx.Simulate(0.1f, 1);
                // After this the effects stay stopped until a rain transition completes.
                vfx.Stop(); // Při startu ho hned vypneme
            }
        }

        StartCoroutine(WeatherRoulette()); 
    }

    IEnumerator WeatherRoulette()
    {
        while (true)
        {
            // Random.Range with floats can return any value between the two limits, so each event
            // lasts a different time.
            yield return new WaitForSeconds(Random.Range(minEventDuration, maxEventDuration)); 
            
            WeatherType newWeather;
            
            // Pokud je teď čisto, hodí si, co přijde (Déšť nebo Noc). Pokud je teď nějaká událost, pošle to zpět na čisto.
            if (currentWeather == WeatherType.Clear)
            {
                // Random.value above 0.5 picks rain, so rain and night are equally likely.
                newWeather = (Random.value > 0.5f) ? WeatherType.Rain : WeatherType.Night;
            }
            else
            {
                newWeather = WeatherType.Clear;
            }

            if (newWeather != currentWeather)
            {
                ChangeWeather(newWeather);
            }
        }
    }

    public void ChangeWeather(WeatherType type)
    {
        float targetRotation = 0f;
        float targetIntensity = originalLightIntensity; 
        float targetExposure = originalExposure;        
        float targetSmoothness = 0f; 
        
        bool activateRain = false;      

        // Výměna materiálu oblohy podle cílového počasí
        if (currentWeather == WeatherType.Clear)
        {
            // The sky material is swapped only when leaving clear; on the way back to clear, the
            // sphere keeps the event's material while it rotates back to 0.
            if (type == WeatherType.Rain && clearRainMat != null)
            {
                sphereRenderer.sharedMaterial = clearRainMat;
            }
            else if (type == WeatherType.Night && clearNightMat != null)
            {
                sphereRenderer.sharedMaterial = clearNightMat;
            }
        }

        switch (type)
        {
            case WeatherType.Rain:
                targetRotation = 180f;            
                targetIntensity = originalLightIntensity * 0.6f; 
                targetExposure = -0.5f;        
                targetSmoothness = 0.8f;
                activateRain = true;              
                break;

            case WeatherType.Night:
                targetRotation = 180f;            
                targetIntensity = 0.05f;          
                targetExposure = -2.5f;        
                targetSmoothness = 0f;
                break;

            case WeatherType.Clear:
                targetRotation = 0f;              
                targetIntensity = originalLightIntensity;
                targetExposure = originalExposure;      
                targetSmoothness = 0f;
                break;
        }

        // Stops any running transition and the running roulette, so every call, including one from
        // outside, restarts the wait before the next random change.
        StopAllCoroutines(); 
        StartCoroutine(SyncTransitionRoutine(targetRotation, targetIntensity, targetExposure, targetSmoothness, activateRain));
        StartCoroutine(WeatherRoulette());
        // Set after the coroutines start; the new roulette waits first, so it reads the updated
        // value.
        currentWeather = type;
    }

    IEnumerator SyncTransitionRoutine(float targetRot, float targetInt, float targetExposure, float targetSmoothness, bool actRain)
    {
        float timeElapsed = 0f;
        
        float startAngle = currentSkyAngle;
        // DeltaAngle takes the shortest way: going to 0 from 180 gives -180, and from 90 (an
        // interrupted transition) gives -90, so the sky never spins the long way round.
        float diff = Mathf.DeltaAngle(startAngle, targetRot);
        float finalTargetAngle = startAngle + diff;
        
        float startInt = mainLight != null ? mainLight.intensity : 1f;
        
        // Each start value is read from the live state, so an interrupted transition continues
        // smoothly from wherever it stopped.
        float startExposure = originalExposure;
        if (colorAdjustments != null) startExposure = colorAdjustments.postExposure.value;

        float startSmoothness = 0f;
        if (floorMaterial != null && floorMaterial.HasProperty("_Smoothness"))
            startSmoothness = floorMaterial.GetFloat("_Smoothness");

        // Vypnout (nebo udržet vypnutý) VFX jen tehdy, když je to cílový ne-déšť
        if (!actRain)
        {
            foreach (VisualEffect vfx in allRainVFX)
            {
                if (vfx != null) vfx.Stop();
            }
        }

        while (timeElapsed < transitionTime)
        {
            float progress = timeElapsed / transitionTime;
            // Smoothstep: progress 0.25 becomes about 0.156 and 0.5 stays 0.5, so changes start
            // and end slowly.
            progress = progress * progress * (3f - 2f * progress); // Ease in-out

            // Rotace
            if (skyObject != null)
            {
                currentSkyAngle = Mathf.Lerp(startAngle, finalTargetAngle, progress);
                Vector3 newRotation = Vector3.zero;
                switch (axisOfRotation)
                {
                    case RotationAxis.X: newRotation.x = currentSkyAngle; break;
                    case RotationAxis.Y: newRotation.y = currentSkyAngle; break;
                    case RotationAxis.Z: newRotation.z = currentSkyAngle; break;
                }
                skyObject.localRotation = Quaternion.Euler(newRotation);
            }

            // Světlo a Mokré kameny
            if (mainLight != null) mainLight.intensity = Mathf.Lerp(startInt, targetInt, progress);
            if (colorAdjustments != null) colorAdjustments.postExposure.value = Mathf.Lerp(startExposure, targetExposure, progress);
            if (floorMaterial != null && floorMaterial.HasProperty("_Smoothness"))
                floorMaterial.SetFloat("_Smoothness", Mathf.Lerp(startSmoothness, targetSmoothness, progress));

            // Time is added after applying, so the first frame uses progress 0; with a
            // transitionTime of 0 the loop is skipped and the values below are set at once.
            timeElapsed += Time.deltaTime;
            yield return null; 
        }

        // Dokončení přechodu
        currentSkyAngle = finalTargetAngle;
        // The loop ends before progress reaches exactly 1, so the targets are set directly here.
        if (mainLight != null) mainLight.intensity = targetInt;
        if (colorAdjustments != null) colorAdjustments.postExposure.value = targetExposure;
        if (floorMaterial != null && floorMaterial.HasProperty("_Smoothness"))
        {
            floorMaterial.SetFloat("_Smoothness", targetSmoothness);
        }

        // Až po dokončení přechodu spustíme kapky VFX
        if (actRain)
        {
            foreach (VisualEffect vfx in allRainVFX)
            {
                if (vfx != null)
                {
                    vfx.Play();
                }
            }
        }
    }
}

/// <summary>
/// Clear is the first value and the default for currentWeather.
/// </summary>
public enum WeatherType { Clear, Rain, Night }

// Osa, kolem které se otáčí obloha
public enum RotationAxis { X, Y, Z }
