/*
 * Builds every object of the race in code and returns them in one RaceScene, so the example and
 * tests can reach each part through a field. Build names the layers and then creates, in order,
 * the ground, camera, a ring of waypoints with one outer branch, spoke-shaped checkpoint triggers,
 * the weather, three karts, a barrel prefab, a standalone bot driver, an arcade car, the caves,
 * the UI and the audio. Later parts take references to earlier ones, above all the weather manager
 * and the player's UpgradeManager, so that order matters. Make, Box, Source and Visuals are the
 * shared helpers, and OnRing places things on the track.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.VFX;

/// <summary>
/// Builds the one race scene in code, wired as the game's inspector would: a ring track of
/// waypoints with one fork, checkpoints as spokes from the ring's centre, the human kart, two bots,
/// a simple bot car, an arcade car, weather, caves, HUD, clock and audio. Art and sounds are blank
/// placeholders named after what they are.
/// </summary>
public class RaceScene
{
    /// <summary>
    /// Ring radius in world units. OnRing turns an angle a into (Radius·sin a, height, Radius·cos
    /// a), so 0° is (0, 0.5, 50) and 90° is (50, 0.5, 0).
    /// </summary>
    public const float Radius = 50f;
    /// <summary>
    /// Layer indices. Masks are built from them as 1 &lt;&lt; layer, so the ground mask is 256.
    /// </summary>
    public const int GroundLayer = 8, ObstacleLayer = 9;

    public StartManager startManager;
    public Player player;
    public Player[] bots;
    public BotDriver botDriver;
    public ArcadeCarController arcadeCar;
    public WaypointNode[] nodes;
    public TrackTrigger[] checkpoints;
    public TrackTrigger finish;
    public WeatherManager weather;
    public CaveUpgradeManager caves;
    public CaveSignManager signs;
    public UpgradePicker leftCave, rightCave;
    public HUDManager hud;
    public AnalogClock clock;
    public GameAudioManager audio;
    public GameObject zone2D, obstacle, barrelPrefab, mainCamera;
    public GrassBillboard[] grass;

    /// <summary>
    /// The parent is set before the world position, so the object lands on the given world point
    /// whatever its parent is. The local rotation is reset to identity.
    /// </summary>
    static GameObject Make(string name, Vector3 position, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.parent = parent;
        go.transform.localRotation = Quaternion.identity;
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Adds a box collider, then returns the existing T or adds one. With T = BoxCollider, that is
    /// the collider just added, so Box&lt;BoxCollider&gt; only adds a collider.
    /// </summary>
    static T Box<T>(GameObject go, Vector3 size, bool trigger = false) where T : Component
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Placeholder art and sounds carry only a name, and that name is what Program prints for
    /// icons, signs and sounds.
    /// </summary>
    static Sprite Art(string name) => new Sprite { name = name };
    static AudioClip Sound(string name) => new AudioClip { name = name };

    static AudioSource Source(string name, Transform parent, AudioClip clip = null)
    {
        // Each source sits on its own child object at the parent's position.
        var source = Make(name, parent.position, parent).AddComponent<AudioSource>();
        source.clip = clip;
        return source;
    }

    /// <summary>
    /// Makes count children, numbered from 1, all inactive at start.
    /// </summary>
    static GameObject[] Visuals(string name, Transform parent, int count) =>
        Enumerable.Range(1, count).Select(i => { var v = Make($"{name} {i}", parent.position, parent); v.SetActive(false); return v; }).ToArray();

    /// <summary>A point on the ring, angle in degrees clockwise from north (+Z).</summary>
    public static Vector3 OnRing(float angle, float radius = Radius, float height = 0.5f) =>
        new Vector3(radius * MathF.Sin(angle * MathF.PI / 180f), height, radius * MathF.Cos(angle * MathF.PI / 180f));

    public static RaceScene Build()
    {
        // Names for layers 0, 8 and 9, matching the layer numbers given to the ground and the
        // obstacle below.
        LayerMask.layerNames[0] = "Default";
        LayerMask.layerNames[GroundLayer] = "Ground";
        LayerMask.layerNames[ObstacleLayer] = "Prekazka";
        // One mask for every ground raycast below: the karts' ground check, the blob shadow, the
        // bot driver and the arcade car.
        int groundMask = 1 << GroundLayer;
        var s = new RaceScene();

        // A slab 1 unit thick, centred at y = -0.5, so its top is at y = 0. It spans ±200 on x and
        // z, which covers the ring and the arcade car at (120, -120).
        var ground = Make("Ground", new Vector3(0, -0.5f, 0));
        ground.layer = GroundLayer;
        Box<BoxCollider>(ground, new Vector3(400, 1, 400));

        // Placed west of the start at (-25, 10, 50), turned 90° in yaw to look along +X and
        // pitched 15° down.
        s.mainCamera = Make("Main Camera", new Vector3(-25, 10, Radius), null, typeof(Camera));
        s.mainCamera.tag = "MainCamera";
        s.mainCamera.transform.rotation = Quaternion.Euler(15, 90, 0);

        // Trať: kruh osmi bodů, za bodem 3 vidlička na vnější větev
        s.nodes = Enumerable.Range(0, 9).Select(i => Make(i < 8 ? $"Waypoint {i}" : "Waypoint 4 (vnější)",
            i < 8 ? OnRing(i * 45f) : OnRing(180f, Radius + 8f)).AddComponent<WaypointNode>()).ToArray();
        // Closes the ring: node i links to i + 1, and node 7 wraps back to node 0.
        for (int i = 0; i < 8; i++) s.nodes[i].nextNodes.Add(s.nodes[(i + 1) % 8]);
        // The fork: Waypoint 3 (135°) gets a second choice, the outer node at 180° on radius 58,
        // which rejoins at Waypoint 5 (225°) and so skips Waypoint 4.
        s.nodes[3].nextNodes.Add(s.nodes[8]);
        s.nodes[8].nextNodes.Add(s.nodes[5]);

        // Checkpointy 1..3 a cíl jako paprsky od středu kruhu; objekt stojí tam, kde paprsek protne trať
        TrackTrigger Spoke(string name, float angle, TrackTrigger.TriggerType type, int index)
        {
            var go = Make(name, OnRing(angle, Radius, 1f));
            // Unit vector from the ring's centre along the spoke.
            Vector3 along = OnRing(angle, 1f, 0f);
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // With Radius 50 the offset is (65 / 2 - 50) = -17.5, so the box centre sits 32.5 from
            // the origin, and a 65-long box reaches from the ring's centre to 15 units beyond the
            // track.
            box.center = along * ((Radius + 15f) / 2f - Radius);
            // The box is not rotated, so its long side lies on whichever world axis the spoke
            // follows. At 90°, along is (1, 0, 0) and the size is (69, 4, 4); at 0° the size is
            // (4, 4, 69). This gives a straight bar only for spokes on the axes, as all four here
            // are.
            box.size = new Vector3(Mathf.Abs(along.x) * (Radius + 15f) + 4f, 4f, Mathf.Abs(along.z) * (Radius + 15f) + 4f);
            var trigger = go.AddComponent<TrackTrigger>();
            trigger.type = type;
            trigger.checkpointIndex = index;
            return trigger;
        }
        // Checkpoints 1 to 3 sit at 90°, 180° and 270°, in the order a lap that runs by rising
        // angle meets them. The finish at 0° has index 0.
        s.checkpoints = new[] { 90f, 180f, 270f }.Select((a, i) => Spoke($"Checkpoint {i + 1}", a, TrackTrigger.TriggerType.Checkpoint, i + 1)).ToArray();
        s.finish = Spoke("Cíl", 0f, TrackTrigger.TriggerType.FinishLine, 0);

        // Počasí
        var weatherGo = Make("Weather", Vector3.zero);
        s.weather = weatherGo.AddComponent<WeatherManager>();
        var sky = Make("Sky Dome", Vector3.zero);
        s.weather.skyObject = sky.transform;
        s.weather.sphereRenderer = sky.AddComponent<MeshRenderer>();
        s.weather.clearRainMat = new Material("M_SkyDome_ClearRain");
        s.weather.clearNightMat = new Material("M_SkyDome_ClearNight");
        s.weather.axisOfRotation = RotationAxis.Y;
        s.weather.mainLight = Make("Sun", new Vector3(0, 100, 0), null, typeof(Light)).GetComponent<Light>();
        s.weather.allRainVFX = new[] { Make("Rain", new Vector3(0, 20, 0), null, typeof(VisualEffect)).GetComponent<VisualEffect>() };
        s.weather.floorMaterial = new Material("M_Floor");
        s.weather.floorMaterial.SetFloat("_Smoothness", 0f);
        s.weather.globalVolume = Make("Global Volume", Vector3.zero, null, typeof(Volume)).GetComponent<Volume>();
        s.weather.globalVolume.profile = new VolumeProfile();
        // The volume's profile holds a ColorAdjustments override from the start.
        s.weather.globalVolume.profile.Add<ColorAdjustments>();
        // Weather fades over 2 s, and each event lasts between 8 and 12 s.
        s.weather.transitionTime = 2f;
        s.weather.minEventDuration = 8f;
        s.weather.maxEventDuration = 12f;

        // Závodníci: hráč, dva boti
        Player Kart(string name, string tag, Vector3 position)
        {
            var go = Make(name, position);
            go.tag = tag;
            // Yaw 90° points the kart along +X. At -10° the ring's tangent is about (0.985, 0,
            // 0.174), so the kart starts about 10° inward of the track's direction.
            go.transform.rotation = Quaternion.Euler(0, 90, 0);
            go.AddComponent<Rigidbody>().linearDamping = 0.5f;
            // The 2 × 1 × 3 collider goes on first, then the Player, which drives the Rigidbody
            // added just above.
            var p = Box<Player>(go, new Vector3(2, 1, 3));
            p.playerName = name;
            // Player casts 1 unit down from its centre, so a kart at y = 0.5 over the ground's top
            // at y = 0 counts as grounded.
            p.groundMask = groundMask;
            // Every kart, bots included, gets the weather physics handler and all three upgrade
            // components. Those that take a weather manager get the one shared manager, which is
            // why the weather is built first.
            go.AddComponent<WeatherPhysicsHandler>().weatherManager = s.weather;
            var lizard = go.AddComponent<Upgrade_Jesterka>();
            lizard.weatherManager = s.weather;
            // Each upgrade's visuals are hidden children of the kart: four for this one, two each
            // for the other two.
            lizard.wheelSpikes = Visuals("Ostny", go.transform, 4);
            go.AddComponent<Upgrade_Chrt>().houndVisuals = Visuals("Uši chrta", go.transform, 2);
            go.AddComponent<Upgrade_Kanec>().boarVisuals = Visuals("Kly kance", go.transform, 2);
            return p;
        }

        // The player starts at -10° on radius 50, about (-8.68, 0.5, 49.24), which is 8.7 units
        // short of the finish spoke at x = 0.
        s.player = Kart("Hráč", "Player", OnRing(-10f));
        // Audio, the UpgradeManager and the blob shadow go on the player's kart only.
        var audioGo = s.player.gameObject;
        var carAudio = audioGo.AddComponent<CarAudioManager>();
        carAudio.engineSource = Source("Engine", audioGo.transform, Sound("engine"));
        carAudio.driftSource = Source("Drift", audioGo.transform, Sound("drift_squeal"));
        var upgrades = audioGo.AddComponent<UpgradeManager>();
        // Placed 3 units ahead and 1 up. With the kart facing +X this is about (-5.68, 1.5,
        // 49.24), and as a child it moves with the kart.
        upgrades.shootPoint = Make("Shoot Point", audioGo.transform.position + audioGo.transform.forward * 3f + Vector3.up, audioGo.transform).transform;
        var shadow = audioGo.AddComponent<VehicleBlobShadow>();
        // The shadow visual has no parent, so it does not turn with the kart. The cast point, 0.4
        // below the kart's centre, is a child and follows the kart.
        shadow.shadowVisual = Make("Blob Shadow", audioGo.transform.position, null, typeof(MeshRenderer)).transform;
        shadow.shadowVisual.GetComponent<MeshRenderer>().sharedMaterial = new Material("M_BlobShadow");
        shadow.castPoint = Make("Cast Point", audioGo.transform.position + Vector3.down * 0.4f, audioGo.transform).transform;
        shadow.groundMask = groundMask;

        // Sud pro draka je prefab: asset, ne objekt běžící scény
        s.barrelPrefab = Make("Drak Barrel", Vector3.zero);
        s.barrelPrefab.AddComponent<Rigidbody>();
        Box<DrakBarrel>(s.barrelPrefab, Vector3.one);
        // Removed from the running scene together with its children, so it serves UpgradeManager
        // as a template rather than as a live object.
        EngineHost.RemoveFromScene(s.barrelPrefab);
        upgrades.barrelPrefab = s.barrelPrefab;

        // Both bots share the player's start angle, one 4 units inside the ring (radius 46) and
        // one 4 units outside (radius 54).
        s.bots = new[] { Kart("Bot 1", "Bot", OnRing(-10f, Radius - 4f)), Kart("Bot 2", "Bot", OnRing(-10f, Radius + 4f)) };
        foreach (var bot in s.bots)
        {
            // Player then leaves its inputs to BotBrain instead of reading the keyboard.
            bot.isBot = true;
            var brain = bot.gameObject.AddComponent<BotBrain>();
            brain.player = bot;
            brain.weatherManager = s.weather;
            brain.groundMask = groundMask;
            brain.raycastPos = bot.transform;
            // Each brain first aims at Waypoint 1 (45°), not at Waypoint 0, which lies only about
            // 8.7 units ahead at 0°.
            brain.currentTargetNode = s.nodes[1];
        }

        // Jednoduchý bot bez Player a arkádové auto mimo závod
        var driverGo = Make("Bot Driver", OnRing(-20f, Radius));
        driverGo.AddComponent<Rigidbody>();
        s.botDriver = Box<BotDriver>(driverGo, new Vector3(2, 1, 3));
        s.botDriver.raycastPoint = driverGo.transform;
        s.botDriver.groundMask = groundMask;
        s.botDriver.weatherManager = s.weather;
        s.botDriver.currentTargetNode = s.nodes[1];

        // Stands far off the ring at (120, 0.5, -120), still on the 400 × 400 ground.
        var arcadeGo = Make("Arcade Car", new Vector3(120, 0.5f, -120));
        var sphere = Make("Sphere", arcadeGo.transform.position, arcadeGo.transform);
        s.arcadeCar = arcadeGo.AddComponent<ArcadeCarController>();
        // The Rigidbody lives on the Sphere child, not on the car root; the visuals hang under Car
        // Visual.
        s.arcadeCar.sphereRB = sphere.AddComponent<Rigidbody>();
        Box<BoxCollider>(sphere, Vector3.one);
        s.arcadeCar.carVisual = Make("Car Visual", arcadeGo.transform.position, arcadeGo.transform).transform;
        s.arcadeCar.carBody = Make("Car Body", arcadeGo.transform.position, s.arcadeCar.carVisual).transform;
        s.arcadeCar.steeringParents = new[] { "FL", "FR" }.Select(n => Make($"Steer {n}", arcadeGo.transform.position, s.arcadeCar.carVisual).transform).ToArray();
        s.arcadeCar.rollingMeshes = new[] { "FL", "FR", "RL", "RR" }.Select(n => Make($"Wheel {n}", arcadeGo.transform.position, s.arcadeCar.carVisual).transform).ToArray();
        s.arcadeCar.groundLayer = groundMask;
        s.arcadeCar.raycastPoint = arcadeGo.transform;

        // Jeskyně s cedulemi a sběrači upgradů
        var cavesGo = Make("Caves", OnRing(112.5f));
        s.caves = cavesGo.AddComponent<CaveUpgradeManager>();
        s.caves.weatherManager = s.weather;
        s.signs = cavesGo.AddComponent<CaveSignManager>();
        // Signs stand at 100°, 6 units each side of the ring and 3 units high, so a kart moving by
        // rising angle passes them before reaching the caves.
        s.signs.leftSign = Make("Left Sign", OnRing(100f, Radius - 6f, 3f), null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        s.signs.rightSign = Make("Right Sign", OnRing(100f, Radius + 6f, 3f), null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        s.signs.houndSprite = Art("sign_hound");
        s.signs.lizardSprite = Art("sign_lizard");
        s.signs.boarSprite = Art("sign_boar");
        UpgradePicker Cave(string name, float radius, bool left)
        {
            // Both pickers are 6 × 4 × 6 triggers at 112.5°: the left one on radius 44, the right
            // one on the ring itself at radius 50.
            var go = Make(name, OnRing(112.5f, radius, 1f));
            var picker = Box<UpgradePicker>(go, new Vector3(6, 4, 6), true);
            picker.upgradeManager = s.caves;
            picker.isLeftCave = left;
            picker.visualModel = Make("Upgrade Model", go.transform.position, go.transform).transform;
            picker.pickupParticles = go.AddComponent<ParticleSystem>();
            picker.pickupSound = Source("Pickup Sound", go.transform, Sound("pickup"));
            return picker;
        }
        s.leftCave = Cave("Left Cave", Radius - 6f, true);
        s.rightCave = Cave("Right Cave", Radius, false);

        // A 16 × 4 × 16 trigger tagged 2DZone at 225° and radius 48, over Waypoint 5, where the
        // fork rejoins.
        s.zone2D = Make("2D Zone", OnRing(225f, Radius - 2f, 1f));
        s.zone2D.tag = "2DZone";
        Box<BoxCollider>(s.zone2D, new Vector3(16, 4, 16), true);

        // Překážka v dráze sudu, 20 jednotek před hráčem
        s.obstacle = Make("Prekazka", s.player.transform.position + s.player.transform.forward * 20f + Vector3.up * 1.5f);
        s.obstacle.layer = ObstacleLayer;
        Box<BoxCollider>(s.obstacle, new Vector3(4, 4, 4));

        // Three grass billboards at 30°, 150° and 250°, each 14 units outside the track.
        s.grass = new[] { 30f, 150f, 250f }.Select(a => Make("Grass", OnRing(a, Radius + 14f)).AddComponent<GrassBillboard>()).ToArray();

        // UI: start, odpočet, pozice, výsledky, HUD a hodiny
        var canvas = Make("Canvas", Vector3.zero, null, typeof(RectTransform));
        TextMeshProUGUI Text(string name, Transform parent) => Make(name, Vector3.zero, parent, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        s.startManager = Make("Race Manager", Vector3.zero).AddComponent<StartManager>();
        s.startManager.startScreenPanel = Make("Start Panel", Vector3.zero, canvas.transform, typeof(RectTransform));
        s.startManager.countdownText = Text("Countdown", canvas.transform);
        s.startManager.positionText = Text("Position", canvas.transform);
        s.startManager.resultsPanel = Make("Results Panel", Vector3.zero, canvas.transform, typeof(RectTransform));
        s.startManager.resultsListText = Text("Results List", s.startManager.resultsPanel.transform);
        // The results stay hidden at start; Program prints them only while this panel is active.
        s.startManager.resultsPanel.SetActive(false);
        // Slot i holds the checkpoint with index i + 1, and the finish comes last.
        s.startManager.checkpointPositions = s.checkpoints.Select(c => c.transform).Append(s.finish.transform).ToArray();
        s.startManager.playerScript = s.player;
        s.startManager.botScripts = s.bots;
        s.startManager.caveManager = s.caves;
        // The upgrade text belongs to the player's UpgradeManager but sits on the shared canvas.
        upgrades.uiUpgradeText = Text("Upgrade Text", canvas.transform);

        s.clock = Make("Clock", Vector3.zero, canvas.transform, typeof(RectTransform)).AddComponent<AnalogClock>();
        RectTransform Hand(string name) => (RectTransform)Make(name, Vector3.zero, s.clock.transform, typeof(RectTransform)).transform;
        // The clock and the start manager hold references to each other.
        s.clock.raceManager = s.startManager;
        s.clock.secondsHand = Hand("Seconds Hand");
        s.clock.minutesHand = Hand("Minutes Hand");
        s.clock.lapsHand = Hand("Laps Hand");
        s.clock.gears = new[] { Hand("Gear 1"), Hand("Gear 2"), Hand("Gear 3") };
        s.startManager.analogClock = s.clock;

        s.hud = Make("HUD", Vector3.zero, canvas.transform, typeof(RectTransform)).AddComponent<HUDManager>();
        s.hud.weatherManager = s.weather;
        // The HUD follows the player's kart, not the bots.
        s.hud.playerCar = s.player.gameObject;
        // Program shows each image's sprite name, or - while the image is disabled or has no
        // sprite.
        s.hud.upgradeImage = Make("Upgrade Icon", Vector3.zero, s.hud.transform, typeof(RectTransform)).AddComponent<Image>();
        s.hud.weatherImage = Make("Weather Icon", Vector3.zero, s.hud.transform, typeof(RectTransform)).AddComponent<Image>();
        s.hud.iconClear = Art("icon_clear");
        s.hud.iconRain = Art("icon_rain");
        s.hud.iconNight = Art("icon_night");
        s.hud.iconLizard = Art("icon_lizard");
        s.hud.iconHound = Art("icon_hound");
        s.hud.iconBoar = Art("icon_boar");

        // Zvuk hry
        s.audio = Make("Game Audio", Vector3.zero).AddComponent<GameAudioManager>();
        s.audio.weatherManager = s.weather;
        s.audio.musicSource = Source("Music", s.audio.transform, Sound("music"));
        // The ambient and SFX sources start without a clip; the three ambient clips, the beep and
        // the go sound are held on the manager.
        s.audio.ambientSource = Source("Ambient", s.audio.transform);
        s.audio.sfxSource = Source("SFX", s.audio.transform);
        s.audio.clearAmbient = Sound("ambient_clear");
        s.audio.nightAmbient = Sound("ambient_night");
        s.audio.rainAmbient = Sound("ambient_rain");
        s.audio.beepSound = Sound("beep");
        s.audio.goSound = Sound("go");
        // The start manager gets the audio manager last, once its sources and clips are set.
        s.startManager.audioManager = s.audio;
        return s;
    }
}
