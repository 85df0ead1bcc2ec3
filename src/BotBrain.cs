/*
 * Drives an AI car by writing throttle, steering and drift flags into a Player component, as a
 * human's input would. Each frame Update checks ground, then stuck detection, then steering toward
 * the current WaypointNode. The target is offset sideways by a wandering amount that is re-rolled
 * at each node. Speed is scaled by a rubber-band rule on raceScore against the human player and by
 * weather and upgrade multipliers. On the ground the bot also rotates itself directly toward the
 * target. FixedUpdate strips sideways velocity so the car barely slides.
 */
using UnityEngine;

public class BotBrain : MonoBehaviour
{
    [Header("Základní Řízení")]
    public Player player;
    public float steerSensitivity = 5f;
    public float waypointDistance = 15f; // HOTFIX: Větší dosah, aby nejel vedle bodu

    [Header("Variabilní Trasa")]
    public float pathWanderOffset = 3f; // HOTFIX: Omezení, aby nevyjížděl do náspu
    public float wanderSpeed = 0.5f;
    private float currentWanderOffset;
    private float targetWanderOffset;

    [Header("Logika Zaseknutí (Couvání)")]
    public float stuckThreshold = 1.5f;
    private float stuckTimer;
    private bool isReversing;
    private float reverseTimer;

    [Header("Magická Gumička (Vyvážení obtížnosti)")]
    public Player humanPlayer;
    public float catchUpBoost = 1.3f;
    public float letPlayerCatchUp = 0.85f;

    [Header("CHEATY PRO BOTA (Odstranění fyziky)")]
    public float cheatTurnPower = 4f;
    public bool killLateralSlip = true;

    [Header("Propojení na Upgrady")]
    public WeatherManager weatherManager;
    private Upgrade_Jesterka jesterka;
    private Upgrade_Chrt chrt;
    private Upgrade_Kanec kanec;

    [Header("Detekce země (Pro skokánky)")]
    public LayerMask groundMask;
    public Transform raycastPos;

    public WaypointNode currentTargetNode;
    private Rigidbody rb;
    private bool isGrounded;

    void Start()
    {
        if (player == null) player = GetComponent<Player>();
        rb = GetComponent<Rigidbody>();
        // The flag is set before the human search below, so this car is not picked as its own
        // human opponent.
        player.isBot = true;

        jesterka = GetComponent<Upgrade_Jesterka>();
        chrt = GetComponent<Upgrade_Chrt>();
        kanec = GetComponent<Upgrade_Kanec>();

        if (humanPlayer == null)
        {
            // The loop keeps the last Player found with isBot false. The search uses
            // FindObjectsSortMode.None, so which one that is depends on the unspecified order.
            Player[] allPlayers = FindObjectsByType<Player>(FindObjectsSortMode.None);
            foreach (var p in allPlayers)
                if (!p.isBot) humanPlayer = p;
        }

        // Starting current equal to target means the bot begins on its wander line instead of
        // easing onto it.
        targetWanderOffset = Random.Range(-pathWanderOffset, pathWanderOffset);
        currentWanderOffset = targetWanderOffset;
    }

    void Update()
    {
        // With no target, for example after a node with no successors, or with Player disabled,
        // inputs are zeroed so the car coasts.
        if (currentTargetNode == null || !player.enabled) 
        { 
            player.vInput = 0; 
            player.hInput = 0; 
            return; 
        }

        CheckGrounded();
        DetectStuck();
        DriveAndSteer();
    }

    void CheckGrounded()
    {
        if (raycastPos == null) return;
        isGrounded = Physics.Raycast(raycastPos.position, -transform.up, 2f, groundMask);
    }

    void DetectStuck()
    {
        // The bot counts as stuck when it asks for throttle above 0.5 while moving under 1.5
        // units/s on the ground. Any frame that breaks this resets the timer, so the condition
        // must hold continuously for stuckThreshold seconds.
        if (player.vInput > 0.5f && rb.linearVelocity.magnitude < 1.5f && !isReversing && isGrounded)
        {
            stuckTimer += Time.deltaTime;
            if (stuckTimer > stuckThreshold)
            {
                isReversing = true;
                reverseTimer = 1.5f;
                stuckTimer = 0f;
                targetWanderOffset = 0f; // HOTFIX: Couvá rovně, nebrání tomu vyjížděná hrana!
            }
        }
        else
        {
            stuckTimer = 0f;
        }

        if (isReversing)
        {
            reverseTimer -= Time.deltaTime;
            if (reverseTimer <= 0f) isReversing = false;
        }
    }

    void DriveAndSteer()
    {
        // The offset eases exponentially toward its target at wanderSpeed per second, so lane
        // changes are gradual.
        currentWanderOffset = Mathf.Lerp(currentWanderOffset, targetWanderOffset, Time.deltaTime * wanderSpeed);
        
        // The aim point slides along the node's right axis; an offset of 2 aims 2 units to the
        // node's right.
        Vector3 targetPos = currentTargetNode.transform.position + (currentTargetNode.transform.right * currentWanderOffset);
        
        Vector3 botPos = new Vector3(transform.position.x, 0, transform.position.z);
        Vector3 targetFlat = new Vector3(targetPos.x, 0, targetPos.z);
        // Y is dropped from both points so height differences on ramps do not bend the steering
        // direction.
        Vector3 dirToTarget = (targetFlat - botPos).normalized;

        // Výpočet bočního úhlu pro korekci (aby nevyjížděl ze silnice)
        float horizontalError = Vector3.Dot(Vector3.Cross(transform.forward, dirToTarget), transform.up);
        
        // Zjištění úhlu k cíli kolem svislé osy (pro zatáčení, brzdění a smyk)
        float angle = Vector3.SignedAngle(transform.forward, dirToTarget, Vector3.up);

        if (isReversing)
        {
            // BOT COUVÁ
            player.vInput = -1f;
            // While backing up, the steering sign is flipped, because reversing turns the car the
            // opposite way.
            player.hInput = -Mathf.Clamp(horizontalError * steerSensitivity, -1f, 1f);
            player.driftUp = true;
            player.driftHeld = false;
            player.driftDown = false;
        }
        else
        {
            // NORMÁLNÍ JÍZDA
            player.hInput = Mathf.Clamp(horizontalError * steerSensitivity, -1f, 1f);

            // Aplikace pevnosti zatáčení podle cheatů
            if (isGrounded)
            {
                // This rotation bypasses the physics. With angle 30°, cheatTurnPower 4 and a 60
                // fps frame, the car turns 2° that frame, so large errors close quickly.
                transform.Rotate(0f, angle * Time.deltaTime * cheatTurnPower, 0f, Space.World);
            }

            float finalSpeed = 1.0f;
            if (humanPlayer != null)
            {
                // If the bot trails by more than 400 points it gets catchUpBoost (1.3). If it
                // leads by more than 600 it gets letPlayerCatchUp (0.85). Otherwise the factor
                // stays 1.
                float diff = player.raceScore - humanPlayer.raceScore;
                if (diff < -400f) finalSpeed = catchUpBoost;
                else if (diff > 600f) finalSpeed = letPlayerCatchUp;
            }

            if (weatherManager != null)
            {
                bool jesterkaActive = jesterka != null && jesterka.isUpgradeActive;
                bool chrtActive = chrt != null && chrt.isUpgradeActive;
                bool kanecActive = kanec != null && kanec.isUpgradeActive;

                // The factors multiply, so a bot trailing by over 400 in rain without
                // Upgrade_Jesterka gets 1.3 × 0.7 = 0.91. With Upgrade_Kanec at night, the night
                // penalty is skipped but its own 0.9 still applies.
                if (weatherManager.currentWeather == WeatherType.Rain && !jesterkaActive) finalSpeed *= 0.7f;
                if (weatherManager.currentWeather == WeatherType.Clear && chrtActive) finalSpeed *= 1.2f;
                if (weatherManager.currentWeather == WeatherType.Night && !kanecActive) finalSpeed *= 0.8f;
                if (kanecActive) finalSpeed *= 0.9f;
            }

            // Pokud musí prudce zabočit, zbrzdí se
            if (Mathf.Abs(angle) > 35f && isGrounded)
                player.vInput = finalSpeed * 0.65f;
            else
                player.vInput = finalSpeed;

            // Smyk/Drift
            if (Mathf.Abs(angle) > 25f && rb.linearVelocity.magnitude > 10f && isGrounded)
            {
                // driftHeld is set every frame, but driftDown is raised only while isDrifting is
                // still false, so it acts like a single press.
                player.driftHeld = true;
                if (!player.isDrifting) player.driftDown = true;
                else player.driftDown = false;
            }
            else 
            { 
                // driftUp is raised only when a drift is in progress, acting as the key release.
                if(player.isDrifting) player.driftUp = true; 
                player.driftHeld = false; 
                player.driftDown = false; 
            }
        }

        // HOTFIX: Vzdálenost se počítá v rovině (bez ohledu na výšku Y)
        float distance = Vector3.Distance(botPos, targetFlat);
        
        // Zjištění, zda již kvůli vyjetí není cíl za bodem (pro zrychlení změny cíle)
        bool passedTarget = Vector3.Dot(new Vector3(transform.forward.x, 0, transform.forward.z).normalized, dirToTarget) < 0f;

        // The bot moves on within waypointDistance (15 by default). If the target is already
        // behind its flat heading, it moves on within three times that distance (45). A new wander
        // offset is rolled for each node.
        if (distance < waypointDistance || (distance < waypointDistance * 3f && passedTarget))
        {
            currentTargetNode = currentTargetNode.GetNextNode();
            targetWanderOffset = Random.Range(-pathWanderOffset, pathWanderOffset);
        }
    }

    void FixedUpdate()
    {
        // CHEAT: Zabíjení smykování do stran
        if (killLateralSlip && rb != null && player.enabled && !isReversing && isGrounded)
        {
            // Local X velocity is zeroed and converted back to world space. This applies only on
            // the ground and not while reversing, so backing out and jumps still move freely.
            Vector3 localVel = transform.InverseTransformDirection(rb.linearVelocity);
            localVel.x = 0; // Zbav se bočního pohybu
            rb.linearVelocity = transform.TransformDirection(localVel);
        }
    }
}
