/*
 * Checks the weather transitions and what follows the weather: light, exposure, floor smoothness,
 * sky rotation and rain effects, the automatic weather roulette, kart grip, the HUD icons, ambient
 * audio, and engine and drift sounds. Tests change the weather directly or wait for the roulette.
 * They sample values partway through and after a transition that ends by about two seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WeatherTests : SceneTest
{
    WeatherManager weather => scene.weather;

    [Fact]
    public void RainBlendsSkyLightExposureAndFloorOverTheTransitionThenRains()
    {
        EngineHost.Step();
        // The rain effect and the exposure override are looked up before the change so they can be
        // read later.
        var rain = weather.allRainVFX[0];
        weather.globalVolume.profile.TryGet(out UnityEngine.Rendering.Universal.ColorAdjustments exposure);
        weather.ChangeWeather(WeatherType.Rain);
        Assert.Equal(WeatherType.Rain, weather.currentWeather);
        // The sky material switches at once, while the rest blends over time.
        Assert.Same(weather.clearRainMat, weather.sphereRenderer.sharedMaterial);
        EngineHost.Run(1f);
        // One second in, the light lies between its clear and rainy values and rain isn't playing
        // yet.
        Assert.InRange(weather.mainLight.intensity, 0.61f, 0.99f);
        Assert.False(rain.isPlaying);

        // By 2.1 s the transition has ended at light 0.6, exposure -0.5, smoothness 0.8 and a sky
        // turned 180 degrees.
        EngineHost.Run(1.1f);
        Assert.Equal(0.6f, weather.mainLight.intensity, 3);
        Assert.Equal(-0.5f, exposure.postExposure.value, 3);
        Assert.Equal(0.8f, weather.floorMaterial.GetFloat("_Smoothness"), 3);
        Assert.Equal(180f, weather.skyObject.localEulerAngles.y, 1);
        Assert.True(rain.isPlaying);

        weather.ChangeWeather(WeatherType.Clear);
        // Going back to clear stops rain at once. DeltaAngle lets a sky angle of 360 count as 0.
        Assert.False(rain.isPlaying);
        EngineHost.Run(2.1f);
        Assert.Equal(1f, weather.mainLight.intensity, 3);
        Assert.Equal(0f, weather.floorMaterial.GetFloat("_Smoothness"), 3);
        Assert.Equal(0f, Mathf.DeltaAngle(0f, weather.skyObject.localEulerAngles.y), 1);
    }

    [Fact]
    public void NightFromClearShowsTheNightSkyAndDarkens()
    {
        EngineHost.Step();
        weather.ChangeWeather(WeatherType.Night);
        Assert.Same(weather.clearNightMat, weather.sphereRenderer.sharedMaterial);
        EngineHost.Run(2.1f);
        // Night darkens the light to 0.05 without rain.
        Assert.Equal(0.05f, weather.mainLight.intensity, 3);
        Assert.False(weather.allRainVFX[0].isPlaying);
    }

    [Fact]
    public void RouletteGoesFromClearToRainOrNightAndBackAtItsIntervals()
    {
        // The loop starts from clear at time 0 and records each change with its time until six
        // changes are seen.
        var changes = new List<(WeatherType weather, float at)> { (WeatherType.Clear, 0f) };
        while (changes.Count < 7)
        {
            EngineHost.Step();
            if (weather.currentWeather != changes[^1].weather) changes.Add((weather.currentWeather, Time.time));
        }
        for (int i = 1; i < changes.Count; i++)
        {
            // Odd entries are rain or night and even entries are clear, each 8 to 12.1 s after the
            // previous one.
            Assert.Equal(i % 2 == 0, changes[i].weather == WeatherType.Clear);
            Assert.InRange(changes[i].at - changes[i - 1].at, 8f, 12.1f);
        }
    }

    [Fact]
    public void RainLowersOnlyTheHumansGripUnlessIgnored()
    {
        EngineHost.Step();
        weather.ChangeWeather(WeatherType.Rain);
        EngineHost.Run(5f);
        // Only the player's grip drops in rain, to 0.33 and 0.2; the bots keep 1 and 0.5.
        AssertGrip(0.33f, 0.2f, scene.player);
        Assert.All(scene.bots, b => AssertGrip(1f, 0.5f, b));

        scene.player.GetComponent<WeatherPhysicsHandler>().ignoreRainEffects = true;
        EngineHost.Run(5f);
        AssertGrip(1f, 0.5f, scene.player);
    }

    static void AssertGrip(float normal, float drift, Player p)
    {
        Assert.Equal(normal, p.normal_grip, 2);
        Assert.Equal(drift, p.drift_grip, 2);
    }

    [Fact]
    public void HudShowsTheWeatherAndTheActiveUpgradeOrHidesIt()
    {
        EngineHost.Step();
        Assert.Same(scene.hud.iconClear, scene.hud.weatherImage.sprite);
        Assert.False(scene.hud.upgradeImage.enabled);

        weather.ChangeWeather(WeatherType.Night);
        var car = scene.player;
        car.GetComponent<Upgrade_Kanec>().isUpgradeActive = true;
        EngineHost.Step();
        Assert.Same(scene.hud.iconNight, scene.hud.weatherImage.sprite);
        Assert.Same(scene.hud.iconBoar, scene.hud.upgradeImage.sprite);

        // With several upgrades active, lizard wins over hound and hound wins over boar.
        car.GetComponent<Upgrade_Chrt>().isUpgradeActive = true;
        EngineHost.Step();
        Assert.Same(scene.hud.iconHound, scene.hud.upgradeImage.sprite);
        car.GetComponent<Upgrade_Jesterka>().isUpgradeActive = true;
        EngineHost.Step();
        Assert.Same(scene.hud.iconLizard, scene.hud.upgradeImage.sprite);
        Assert.True(scene.hud.upgradeImage.enabled);

        car.GetComponent<Upgrade_Kanec>().isUpgradeActive = false;
        car.GetComponent<Upgrade_Chrt>().isUpgradeActive = false;
        car.GetComponent<Upgrade_Jesterka>().isUpgradeActive = false;
        EngineHost.Step();
        Assert.False(scene.hud.upgradeImage.enabled);
    }

    [Fact]
    public void AmbientCrossFadesToTheNewWeathersClip()
    {
        var ambient = scene.audio.ambientSource;
        EngineHost.Step();
        Assert.Same(scene.audio.clearAmbient, ambient.clip);
        Assert.Equal(0.8f, ambient.volume);

        weather.ChangeWeather(WeatherType.Rain);
        // At 0.3 s the ambient is fading out on the clear clip. By 1.5 s it has switched to the
        // rain clip and risen back near 0.8.
        EngineHost.Run(0.3f);
        Assert.Same(scene.audio.clearAmbient, ambient.clip);
        Assert.InRange(ambient.volume, 0.2f, 0.5f);
        EngineHost.Run(1.2f);
        Assert.Same(scene.audio.rainAmbient, ambient.clip);
        Assert.InRange(ambient.volume, 0.8f, 0.85f);

        // A second PlayMusic call doesn't replay the clip.
        scene.audio.PlayMusic();
        scene.audio.PlayMusic();
        Assert.Single(AudioSource.played, scene.audio.musicSource.clip);
    }

    [Fact]
    public void EnginePitchFollowsSpeedAndTheSquealPlaysWhileDriftingFast()
    {
        var audio = scene.player.GetComponent<CarAudioManager>();
        StartRace();
        Hold(KeyCode.UpArrow);
        // Five seconds of full throttle bring engine pitch to 1.4, with the drift squeal silent.
        EngineHost.Run(5f);
        Assert.Equal(1.4f, audio.engineSource.pitch, 2);
        Assert.Equal(0f, audio.driftSource.volume);

        // Drifting right with Space raises the squeal to volume 0.7 and pitch 1.2 to 1.25. Without
        // Space, it fades to 0 within a second.
        Hold(KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.Space);
        EngineHost.Run(1f);
        Assert.Equal(0.7f, audio.driftSource.volume, 2);
        Assert.InRange(audio.driftSource.pitch, 1.2f, 1.25f);

        Hold(KeyCode.UpArrow);
        EngineHost.Run(1f);
        Assert.Equal(0f, audio.driftSource.volume, 2);
    }
}
