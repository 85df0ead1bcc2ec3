/*
 * Exercises the kart, bot, arcade car, waypoint, grass and blob shadow scripts in the scene that
 * SceneTest builds, reached through scene. Each test sets the held keys with Hold, or changes
 * fields and Rigidbody velocities directly. It then advances the game with EngineHost.Run for a
 * span of time or with EngineHost.Step for one frame, and asserts on the resulting state. Many
 * expected values are derived from tuning numbers, such as the speed gained per unit of time or
 * the extra downward pull in the air.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests : SceneTest
{
    Player player => scene.player;
    Rigidbody Body(Component c) => c.GetComponent<Rigidbody>();

    [Fact]
    public void UpArrowSpeedsTheKartUpToItsMaxAlongItsHeading()
    {
        StartRace();
        Vector3 start = player.transform.position;
        Hold(KeyCode.UpArrow);
        EngineHost.Run(1f);
        // One unit of Run gives a speed of 10. Five units at that rate would give 50, so the 40
        // checked next can only be the kart's cap.
        Assert.Equal(10f, player.current_speed, 1);
        EngineHost.Run(4f);
        Assert.Equal(40f, player.current_speed, 0);
        Assert.True(player.isGrounded);
        Vector3 moved = player.transform.position - start;
        // A large x and near-zero z and y show that the kart drives along world x from the start
        // and stays on the ground.
        Assert.True(moved.x > 100f && Mathf.Abs(moved.z) < 1f && Mathf.Abs(moved.y) < 0.1f);
        // The Dot checks that the Rigidbody itself carries the 40 along the heading, not just the
        // current_speed field.
        Assert.Equal(40f, Vector3.Dot(Body(player).linearVelocity, player.transform.forward), 0);
    }

    [Fact]
    public void KnockoutStopsTheKartForAWhile()
    {
        StartRace();
        Hold(KeyCode.UpArrow);
        EngineHost.Run(2f);
        player.StartCoroutine(player.ApplyKnockout());
        // One Step lets the knockout take hold before the reference position is taken, so the
        // distance below measures only drift during the knockout.
        EngineHost.Step();
        Vector3 stopped = player.transform.position;
        EngineHost.Run(1.5f);
        Assert.True(player.isKnockedOut);
        Assert.Equal(0f, player.current_speed);
        Assert.Equal(0f, Vector3.Distance(stopped, player.transform.position), 1);
        // The knockout is still on after 1.5 and over by 2.5, so it ends somewhere in between.
        EngineHost.Run(1f);
        Assert.False(player.isKnockedOut);
        Assert.True(player.current_speed > 0f);
    }

    [Fact]
    public void DriftTurnsFasterAndReleasesIntoBoost()
    {
        StartRace();
        Hold(KeyCode.UpArrow);
        EngineHost.Run(3f);
        Hold(KeyCode.UpArrow, KeyCode.RightArrow);
        float yaw = player.transform.eulerAngles.y;
        EngineHost.Run(0.2f);
        // Plain steering turns 20 degrees in 0.2, which is 100 per unit of time. The drift below
        // must reach 30, half again as fast. The subtraction holds only while the yaw does not
        // wrap past 360.
        Assert.Equal(20f, player.transform.eulerAngles.y - yaw, 0);

        Hold(KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.Space);
        yaw = player.transform.eulerAngles.y;
        EngineHost.Run(0.2f);
        Assert.True(player.isDrifting);
        Assert.Equal(30f, player.transform.eulerAngles.y - yaw, 0);

        Hold(KeyCode.UpArrow);
        // A single frame after Space is released ends the drift and sets current_speed to
        // boost_speed.
        EngineHost.Step();
        Assert.False(player.isDrifting);
        Assert.Equal(player.boost_speed, player.current_speed, 0);
    }

    [Fact]
    public void GripKeepsOnlyItsShareOfTheSidewaysSlide()
    {
        StartRace();
        EngineHost.Step();
        Body(player).linearVelocity = player.transform.right * 10f;
        player.normal_grip = 0.25f;
        EngineHost.Step();
        // Sideways 10 with grip 0.25 leaves 10 × (1 − 0.25) = 7.5. The range down to 7.3 allows
        // for the step's other losses, and grip 1 then removes the slide entirely.
        Assert.InRange(Vector3.Dot(Body(player).linearVelocity, player.transform.right), 7.3f, 7.5f);
        player.normal_grip = 1f;
        EngineHost.Step();
        Assert.Equal(0f, Vector3.Dot(Body(player).linearVelocity, player.transform.right), 2);
    }

    [Fact]
    public void InTheAirTheKartKeepsItsHorizontalSpeedAndFallsFaster()
    {
        StartRace();
        player.transform.position += Vector3.up * 20f;
        Body(player).linearVelocity = player.transform.forward * 30f;
        EngineHost.Run(0.5f);
        Assert.False(player.isGrounded);
        Vector3 v = Body(player).linearVelocity;
        // After 0.5 of gravity plus an extra 15 of downward pull, the vertical speed would be
        // about −12.4. Anything below that shows the kart is pulled harder than free fall.
        Assert.True(v.y < -(9.81f + 15f) * 0.5f);
        Assert.True(new Vector3(v.x, 0, v.z).magnitude > 20f);
    }

    [Fact]
    public void ArcadeCarFollowsItsSpherePushedOnTheGroundAndTurnsWhenMoving()
    {
        var car = scene.arcadeCar;
        Hold(KeyCode.RightArrow);
        EngineHost.Run(0.5f);
        // After a frame the sphere has no parent, so it moves on its own and the car follows it.
        Assert.Null(car.sphereRB.transform.parent);
        // Steering while standing still leaves the yaw at 0.
        Assert.Equal(0f, car.carVisual.eulerAngles.y, 1);

        Hold(KeyCode.UpArrow, KeyCode.RightArrow);
        EngineHost.Run(1f);
        Assert.True(car.sphereRB.linearVelocity.magnitude > 5f);
        Assert.Equal(car.sphereRB.transform.position, car.transform.position);
        Assert.InRange(car.carVisual.eulerAngles.y, 10f, 180f);
        Assert.Equal(30f, car.steeringParents[0].localEulerAngles.y, 1);
        // A z angle from 300 to 359 is a small negative roll, meaning the body leans while turning
        // right.
        Assert.InRange(car.carBody.localEulerAngles.z, 300f, 359f);
        Assert.NotEqual(0f, car.rollingMeshes[0].localEulerAngles.x);

        // Brzdění couváním za jízdy vpřed zatáčí stále na stranu volantu
        float yaw = car.carVisual.eulerAngles.y;
        Hold(KeyCode.DownArrow, KeyCode.RightArrow);
        EngineHost.Run(0.2f);
        Assert.True(car.carVisual.eulerAngles.y > yaw);

        // Ve vzduchu padá rychleji než volným pádem
        Hold();
        car.sphereRB.transform.position += Vector3.up * 30f;
        EngineHost.Run(0.5f);
        Assert.True(car.sphereRB.linearVelocity.y < -(9.81f + 30f) * 0.45f);
    }

    [Fact]
    public void BotsDriveTheWaypointsThroughTheCheckpoints()
    {
        StartRace();
        EngineHost.Run(4f);
        Assert.All(scene.bots, b => Assert.True(b.lastCheckpoint >= 1));
        // Each bot has reached checkpoint 1 and already targets a node past nodes[1].
        Assert.All(scene.bots, b => Assert.NotSame(scene.nodes[1], b.GetComponent<BotBrain>().currentTargetNode));
    }

    [Fact]
    public void StuckBotReversesStraight()
    {
        StartRace();
        var bot = scene.bots[0];
        // The physics step divides velocity by 1 + linearDamping × fixedDeltaTime, so this damping
        // pins the bot in place while it keeps throttling. The first assertion sees it still
        // driving forward, and the second sees it reversing at full throttle.
        Body(bot).linearDamping = 1e6f;
        EngineHost.Run(1f);
        Assert.True(bot.vInput > 0.5f);
        EngineHost.Run(1f);
        Assert.Equal(-1f, bot.vInput);
    }

    [Fact]
    public void GroundedBotLosesItsSidewaysSlipUnlessTheCheatIsOff()
    {
        StartRace();
        EngineHost.Run(0.5f);
        var bot = scene.bots[0];
        bot.normal_grip = 0f;
        Body(bot).linearVelocity = bot.transform.right * 10f;
        EngineHost.Step();
        // Grip 0 alone would keep the slide. The bot still loses it because killLateralSlip is on
        // until the next block turns it off.
        Assert.Equal(0f, Vector3.Dot(Body(bot).linearVelocity, bot.transform.right), 2);

        bot.GetComponent<BotBrain>().killLateralSlip = false;
        Body(bot).linearVelocity = bot.transform.right * 10f;
        EngineHost.Step();
        Assert.True(Vector3.Dot(Body(bot).linearVelocity, bot.transform.right) > 9f);
    }

    /// <summary>
    /// Being 500 behind gives 1.3 and 700 ahead gives 0.85. Rain multiplies by 0.7, which the
    /// lizard upgrade cancels. The hound upgrade gives 1.2, and night gives 0.8, which the boar
    /// upgrade lifts to 0.9.
    /// </summary>
    [Theory]
    [InlineData(0f, WeatherType.Clear, "", 1f)]
    [InlineData(-500f, WeatherType.Clear, "", 1.3f)]
    [InlineData(700f, WeatherType.Clear, "", 0.85f)]
    [InlineData(-500f, WeatherType.Rain, "", 1.3f * 0.7f)]
    [InlineData(0f, WeatherType.Rain, "lizard", 1f)]
    [InlineData(0f, WeatherType.Clear, "hound", 1.2f)]
    [InlineData(0f, WeatherType.Night, "", 0.8f)]
    [InlineData(0f, WeatherType.Night, "boar", 0.9f)]
    public void RubberBandWeatherAndUpgradesScaleTheBotsThrottle(float ahead, WeatherType weather, string upgrade, float expected)
    {
        StartRace();
        var bot = scene.bots[0];
        scene.weather.currentWeather = weather;
        bot.GetComponent<Upgrade_Jesterka>().isUpgradeActive = upgrade == "lizard";
        bot.GetComponent<Upgrade_Chrt>().isUpgradeActive = upgrade == "hound";
        bot.GetComponent<Upgrade_Kanec>().isUpgradeActive = upgrade == "boar";
        scene.startManager.enabled = false;
        // ahead sets the bot's raceScore relative to the player's, so a negative value puts it
        // behind.
        bot.raceScore = player.raceScore + ahead;
        EngineHost.Step();
        Assert.Equal(expected, bot.vInput, 3);
    }

    [Theory]
    [InlineData(WeatherType.Clear, 45f)]
    [InlineData(WeatherType.Rain, 45f * 0.6f)]
    [InlineData(WeatherType.Night, 45f * 0.8f)]
    public void SimpleBotDrivesTowardItsNodeAtTheWeathersSpeed(WeatherType weather, float speed)
    {
        scene.weather.currentWeather = weather;
        EngineHost.Run(0.1f);
        scene.weather.enabled = false;
        // Disabling the weather component and setting the weather again holds it fixed for the
        // remaining 3.9.
        scene.weather.currentWeather = weather;
        EngineHost.Run(3.9f);
        var v = Body(scene.botDriver).linearVelocity;
        // The checked horizontal speed is 45 in clear weather, 27 in rain and 36 at night.
        Assert.Equal(speed, new Vector3(v.x, 0, v.z).magnitude, 0);
        Assert.NotSame(scene.nodes[1], scene.botDriver.currentTargetNode);
    }

    [Fact]
    public void SimpleBotFallsFasterWhenAirborne()
    {
        EngineHost.Step();
        scene.botDriver.transform.position += Vector3.up * 20f;
        EngineHost.Run(0.5f);
        // The limit is 0.45 of the fall speed after 0.5 with gravity plus an extra 10 of downward
        // pull.
        Assert.True(Body(scene.botDriver).linearVelocity.y < -(9.81f + 10f) * 0.45f);
    }

    [Fact]
    public void WaypointGivesItsOnlyNextNodeABranchAtAForkAndNullAtTheEnd()
    {
        Assert.Same(scene.nodes[1], scene.nodes[0].GetNextNode());

        // Forty draws from the fork node must produce exactly its two branches, nodes 4 and 8, and
        // no other node.
        var picked = Enumerable.Range(0, 40).Select(_ => scene.nodes[3].GetNextNode()).Distinct();
        Assert.Equal(new[] { scene.nodes[4], scene.nodes[8] }.OrderBy(n => n.name), picked.OrderBy(n => n.name));

        // A node with no next nodes returns null.
        Assert.Null(new GameObject("End").AddComponent<WaypointNode>().GetNextNode());
    }

    [Fact]
    public void WaypointGizmoDrawsALineToEachNextNode()
    {
        scene.nodes[3].gameObject.SendMessage("OnDrawGizmos");
        // Gizmos.lines must hold exactly one line from node 3 to each branch, in the order of the
        // branches.
        Assert.Equal(new[] { scene.nodes[4], scene.nodes[8] }.Select(n => (scene.nodes[3].transform.position, n.transform.position)), Gizmos.lines);
    }

    [Fact]
    public void GrassFacesTheCamerasDirectionUpright()
    {
        EngineHost.Step();
        Vector3 camera = scene.mainCamera.transform.forward;
        // Each grass object faces the camera's forward direction flattened onto the ground plane
        // and normalized.
        Assert.All(scene.grass, g => Assert.Equal(new Vector3(camera.x, 0, camera.z).normalized, g.transform.forward));
    }

    [Fact]
    public void BlobShadowSitsOnTheGroundGrowsAndFadesWithHeightAndHidesOverNothing()
    {
        var shadow = player.GetComponent<VehicleBlobShadow>().shadowVisual;
        var material = shadow.GetComponent<MeshRenderer>().material;
        EngineHost.Step();
        // On the ground the shadow sits at height 0.05, at scale about 1, fully opaque and facing
        // down. Three units higher it grows to about 2.25 and fades to below half.
        Assert.Equal(0.05f, shadow.position.y, 3);
        Assert.InRange(shadow.localScale.x, 1f, 1.05f);
        Assert.InRange(material.color.a, 0.98f, 1f);
        Assert.Equal(Vector3.down, shadow.forward);

        player.transform.position += Vector3.up * 3f;
        EngineHost.Step();
        Assert.Equal(player.transform.position.x, shadow.position.x, 3);
        Assert.InRange(shadow.localScale.x, 2.2f, 2.3f);
        Assert.InRange(material.color.a, 0.4f, 0.5f);

        player.transform.position = new Vector3(300, 0.5f, 0);
        // At x = 300 there is no ground underneath, so the shadow object is deactivated.
        EngineHost.Step();
        Assert.False(shadow.gameObject.activeSelf);
    }
}
