/*
 * Checks how the caves roll upgrades and what each kart upgrade does once it is picked up,
 * switched on or added. The first class calls the cave roller directly. The second moves the
 * player into caves, karts and the 2D zone, then steps the engine so the pickup, collision and
 * zone triggers run. Several tests turn the other flag upgrades off with Only so their easing back
 * doesn't mix in. They then run five seconds so eased values settle before rounding them to one
 * decimal.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class UpgradeTests : SceneTest
{
    [Fact]
    public void CaveRollGivesTheWeathersPairAndSetsBothSigns()
    {
        scene.weather.currentWeather = WeatherType.Rain;
        // A smart roll chance of 100 makes the roll follow the weather; for rain, the pair is
        // hound and lizard in either order.
        scene.caves.smartRollChance = 100;
        scene.caves.RollNewUpgrades();

        var pair = new[] { scene.caves.leftCaveUpgrade, scene.caves.rightCaveUpgrade };
        Assert.Equal(new[] { UpgradeType.Hound, UpgradeType.Lizard }, pair.OrderBy(t => t));
        // Each sign must show the sprite of the upgrade on its own side.
        Sprite Expected(UpgradeType t) => t == UpgradeType.Hound ? scene.signs.houndSprite : scene.signs.lizardSprite;
        Assert.Same(Expected(pair[0]), scene.signs.leftSign.sprite);
        Assert.Same(Expected(pair[1]), scene.signs.rightSign.sprite);
    }

    [Fact]
    public void RandomCaveRollNeverGivesTwoEqualCaves()
    {
        // With the smart roll at 0, each roll is random; fifty rolls check that the two caves
        // differ and neither is None.
        scene.caves.smartRollChance = 0;
        for (int i = 0; i < 50; i++)
        {
            scene.caves.RollNewUpgrades();
            Assert.NotEqual(scene.caves.leftCaveUpgrade, scene.caves.rightCaveUpgrade);
            Assert.DoesNotContain(UpgradeType.None, new[] { scene.caves.leftCaveUpgrade, scene.caves.rightCaveUpgrade });
        }
    }
}

public class UpgradePickupTests : SceneTest
{
    Player player => scene.player;

    /// <summary>The kart carries all three flag upgrades, and each inactive one eases the speeds back
    /// to its own originals; the others are switched off to see one upgrade alone.</summary>
    void Only<T>() where T : MonoBehaviour
    {
        // Comparing types leaves only T enabled. A type that isn't one of the three, such as the
        // bird, switches all three off.
        player.GetComponent<Upgrade_Jesterka>().enabled = typeof(T) == typeof(Upgrade_Jesterka);
        player.GetComponent<Upgrade_Chrt>().enabled = typeof(T) == typeof(Upgrade_Chrt);
        player.GetComponent<Upgrade_Kanec>().enabled = typeof(T) == typeof(Upgrade_Kanec);
    }

    static void Carry(Component c, Vector3 to)
    {
        // One step after moving lets triggers and collisions at the new position fire.
        c.transform.position = to;
        EngineHost.Step();
    }

    [Fact]
    public void CavesRollATenthOfASecondAfterStart()
    {
        // The signs are still blank after the first step and are set 0.1 s later.
        EngineHost.Step();
        Assert.Null(scene.signs.leftSign.sprite);
        EngineHost.Run(0.1f);
        Assert.NotNull(scene.signs.leftSign.sprite);
        Assert.NotNull(scene.signs.rightSign.sprite);
    }

    [Fact]
    public void PickupTurnsOnExactlyTheCavesUpgradeAndBlocksWhileTheModelRegrows()
    {
        EngineHost.Step();
        // The cave is forced to boar and the hound is switched on first, to show that a pickup
        // turns off the other upgrades.
        scene.caves.leftCaveUpgrade = UpgradeType.Boar;
        player.GetComponent<Upgrade_Chrt>().isUpgradeActive = true;
        var model = scene.leftCave.visualModel;
        Carry(player, scene.leftCave.transform.position);
        Assert.True(player.GetComponent<Upgrade_Kanec>().isUpgradeActive);
        Assert.False(player.GetComponent<Upgrade_Chrt>().isUpgradeActive);
        Assert.False(player.GetComponent<Upgrade_Jesterka>().isUpgradeActive);
        Assert.True(scene.leftCave.pickupParticles.isPlaying);
        Assert.Contains(scene.leftCave.pickupSound.clip, AudioSource.played);
        // By 0.2 s after the pickup, the cave's model is hidden while it regrows.
        EngineHost.Run(0.2f);
        Assert.False(model.gameObject.activeSelf);

        // Během obnovy nejde sebrat znovu
        scene.caves.leftCaveUpgrade = UpgradeType.Hound;
        // Leaving and re-entering is needed for a fresh trigger entry.
        Carry(player, Vector3.zero);
        Carry(player, scene.leftCave.transform.position);
        Assert.False(player.GetComponent<Upgrade_Chrt>().isUpgradeActive);

        // After a further 3.2 s, the model is back at full scale. A new entry then picks up the
        // hound and turns the boar off.
        EngineHost.Run(3.2f);
        Assert.True(model.gameObject.activeSelf);
        Assert.Equal(Vector3.one, model.localScale);
        Carry(player, Vector3.zero);
        Carry(player, scene.leftCave.transform.position);
        Assert.True(player.GetComponent<Upgrade_Chrt>().isUpgradeActive);
        Assert.False(player.GetComponent<Upgrade_Kanec>().isUpgradeActive);
    }

    [Fact]
    public void HoundRaisesSpeedsAndLowersTurningWhileActiveThenEasesBack()
    {
        var hound = player.GetComponent<Upgrade_Chrt>();
        Only<Upgrade_Chrt>();
        hound.isUpgradeActive = true;
        // Five seconds lets the easing settle. The active hound gives max speed 50, boost 62.5,
        // turn 60 and drift turn 90, against 40, 50, 100 and 150 after easing back.
        EngineHost.Run(5f);
        Assert.Equal((50f, 62.5f, 60f, 90f), (Round(player.desiredMaxSpeed), Round(player.boost_speed), Round(player.turn_speed), Round(player.drift_turn_speed)));
        Assert.All(hound.houndVisuals, v => Assert.True(v.activeSelf));

        hound.isUpgradeActive = false;
        EngineHost.Run(5f);
        Assert.Equal((40f, 50f, 100f, 150f), (Round(player.desiredMaxSpeed), Round(player.boost_speed), Round(player.turn_speed), Round(player.drift_turn_speed)));
        Assert.All(hound.houndVisuals, v => Assert.False(v.activeSelf));
    }

    /// <summary>
    /// Rounding to one decimal absorbs the tail of the easing toward its target.
    /// </summary>
    static float Round(float f) => (float)System.Math.Round(f, 1);

    [Fact]
    public void LizardIsFasterAndGripsInRainSlowerWhenDry()
    {
        var lizard = player.GetComponent<Upgrade_Jesterka>();
        var grip = player.GetComponent<WeatherPhysicsHandler>();
        Only<Upgrade_Jesterka>();
        EngineHost.Step();
        lizard.isUpgradeActive = true;
        scene.weather.ChangeWeather(WeatherType.Rain);
        EngineHost.Run(5f);
        // In rain, the lizard raises max speed from 40 to 44 and makes the kart ignore rain grip.
        // Dry, it is 36.8, and when inactive it returns to 40.
        Assert.Equal(44f, Round(player.desiredMaxSpeed));
        Assert.True(grip.ignoreRainEffects);
        Assert.All(lizard.wheelSpikes, s => Assert.True(s.activeSelf));

        scene.weather.ChangeWeather(WeatherType.Clear);
        EngineHost.Run(5f);
        Assert.Equal(36.8f, Round(player.desiredMaxSpeed));
        Assert.False(grip.ignoreRainEffects);

        lizard.isUpgradeActive = false;
        EngineHost.Run(5f);
        Assert.Equal(40f, Round(player.desiredMaxSpeed));
        Assert.All(lizard.wheelSpikes, s => Assert.False(s.activeSelf));
    }

    [Fact]
    public void BoarIsHeavierAndKnocksOutAKartItHitsOnlyWhileActive()
    {
        var boar = player.GetComponent<Upgrade_Kanec>();
        var bot = scene.bots[0];
        Only<Upgrade_Kanec>();
        EngineHost.Step();
        // Hitting a bot while the boar is inactive knocks nobody out.
        Carry(player, bot.transform.position);
        Assert.False(bot.isKnockedOut);

        boar.isUpgradeActive = true;
        // The player is moved off the bot before five seconds of easing bring acceleration to 6
        // and boost to 57.5.
        Carry(player, Vector3.zero);
        EngineHost.Run(5f);
        Assert.Equal((6f, 57.5f), (Round(player.acceleration), Round(player.boost_speed)));
        Carry(player, bot.transform.position);
        Assert.True(bot.isKnockedOut);
        // Only the kart that was hit is knocked out, not the boar's driver.
        Assert.False(player.isKnockedOut);
    }

    [Fact]
    public void BirdSlowsAtOnceFallsSlowerSteersInTheAirAndRestoresWhenRemoved()
    {
        Only<Upgrade_Ptak>();
        EngineHost.Step();
        // The bird acts on the next step without easing: max speed and current max drop to 35 and
        // air gravity to 0.6.
        var bird = player.gameObject.AddComponent<Upgrade_Ptak>();
        EngineHost.Step();
        Assert.Equal((35f, 35f, 0.6f), (player.desiredMaxSpeed, player.current_max_speed, player.airGravityMultiplier));

        var body = player.GetComponent<Rigidbody>();
        // Twenty units up with sideways velocity, one second of air steering turns the motion so
        // more of it runs along the kart's forward than its right.
        player.transform.position += Vector3.up * 20f;
        body.linearVelocity = player.transform.right * 20f;
        EngineHost.Run(1f);
        Assert.True(Vector3.Dot(body.linearVelocity, player.transform.forward) > Vector3.Dot(body.linearVelocity, player.transform.right));

        // Pád sám o sobě dopředu nezrychlí
        player.transform.position += Vector3.up * 20f;
        // A straight drop at 40 for 0.2 s must leave horizontal speed below 1.
        body.linearVelocity = Vector3.down * 40f;
        EngineHost.Run(0.2f);
        Assert.True(new Vector3(body.linearVelocity.x, 0f, body.linearVelocity.z).magnitude < 1f);

        // Destroying the bird restores 40, 40 and 1 on the next step.
        Object.Destroy(bird);
        EngineHost.Step();
        Assert.Equal((40f, 40f, 1f), (player.desiredMaxSpeed, player.current_max_speed, player.airGravityMultiplier));
    }

    [Fact]
    public void DragonThrowsABarrelOnFWithACooldownThatBreaksObstaclesAndKnocksOutKarts()
    {
        EngineHost.Step();
        player.gameObject.AddComponent<Upgrade_Drak>();
        // Pressing F throws one barrel, and current speed reads -35 right after.
        Hold(KeyCode.F);
        EngineHost.Step();
        Assert.Single(Object.FindObjectsByType<DrakBarrel>(FindObjectsSortMode.None));
        Assert.Equal(-35f, player.current_speed);

        Hold();
        EngineHost.Step();
        // A second F inside the cooldown throws nothing, so speed stays at -35. By 0.5 s, the
        // first barrel has broken the obstacle and is gone.
        Hold(KeyCode.F);
        EngineHost.Run(0.5f);
        Assert.Equal(-35f, player.current_speed);
        Assert.True(scene.obstacle == null);
        Assert.Empty(Object.FindObjectsByType<DrakBarrel>(FindObjectsSortMode.None));

        // Bot visí v dráze sudu
        var bot = scene.bots[0];
        // With gravity off, the bot hangs ten units ahead and two up, in the barrel's path.
        bot.GetComponent<Rigidbody>().useGravity = false;
        bot.transform.position = player.transform.position + player.transform.forward * 10f + Vector3.up * 2f;
        Hold();
        // After 2.1 s the cooldown has passed, and a new throw knocks out the bot; speed then
        // reads -70.
        EngineHost.Run(2.1f);
        Hold(KeyCode.F);
        EngineHost.Run(0.2f);
        Assert.True(bot.isKnockedOut);
        Assert.Equal(-70f, player.current_speed);
    }

    [Fact]
    public void LeavingTheTwoDZoneSwapsInThePendingUpgrade()
    {
        var manager = player.GetComponent<UpgradeManager>();
        // Counts hound components on the player's object; the scene kart already carries one.
        int Hounds() => Object.FindObjectsByType<Upgrade_Chrt>(FindObjectsSortMode.None).Count(c => c.gameObject == player.gameObject);
        EngineHost.Step();
        manager.SetPendingUpgrade(UpgradeManager.UpgradeType.Chrt);
        // Entering the zone adds nothing. Leaving it adds the pending hound as a second component,
        // names it on the HUD, clears the pending slot and sets current speed to current max.
        Carry(player, scene.zone2D.transform.position);
        Assert.Equal(1, Hounds());
        Carry(player, Vector3.zero);
        Assert.Equal(2, Hounds());
        Assert.Equal("Chrt", manager.uiUpgradeText.text);
        Assert.Equal(UpgradeManager.UpgradeType.Nic, manager.pendingUpgrade);
        Assert.Equal(player.current_max_speed, player.current_speed);
        EngineHost.Run(3f);
        // After three seconds, the added hound has lowered turning below 100.
        Assert.True(player.turn_speed < 100f);

        // A pending bird replaces the added hound, leaving only the original, and becomes the
        // active upgrade.
        manager.SetPendingUpgrade(UpgradeManager.UpgradeType.Ptak);
        Carry(player, scene.zone2D.transform.position);
        Carry(player, Vector3.zero);
        EngineHost.Step();
        Assert.Equal(1, Hounds());
        Assert.NotNull(player.GetComponent<Upgrade_Ptak>());
        Assert.Equal(UpgradeManager.UpgradeType.Ptak, manager.activeUpgrade);
    }
}
