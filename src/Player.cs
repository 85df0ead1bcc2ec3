using System.Collections;
using UnityEngine;

/// <summary>
/// The kart controller. A human reads the keyboard, a bot's inputs are written by BotBrain. Speed
/// eases toward the max, a drift releases into boost_speed, grip holds the kart to its heading.
/// </summary>
public class Player : MonoBehaviour
{
    [Header("Závodní Data")]
    public string playerName = "Player";
    public bool isBot = false;
    public int currentLap = 1;
    public int lastCheckpoint = 0;
    public float raceScore;
    public string finalRaceTime;

    [Header("Vstupy (hráč z klávesnice, bot z BotBrain)")]
    public float vInput;
    public float hInput;
    public bool driftDown;
    public bool driftHeld;
    public bool driftUp;
    public KeyCode driftKey = KeyCode.Space;

    [Header("Rychlost")]
    public float acceleration = 10f;
    public float desiredMaxSpeed = 40f;
    public float current_max_speed = 40f;
    public float boost_speed = 50f;

    [Header("Zatáčení a Drift")]
    public float turn_speed = 100f;
    public float drift_turn_speed = 150f;
    public float normal_grip = 1f;
    public float drift_grip = 0.5f;

    [Header("Vzduch a Země")]
    public float airGravityMultiplier = 1f;
    public LayerMask groundMask;

    private const float extraAirGravity = 20f;
    private const float groundCheckDistance = 1f;
    private const float knockoutTime = 2f;

    [Header("Stav")]
    public float current_speed;
    public bool isDrifting;
    public bool isGrounded;
    public bool isKnockedOut;

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (!isBot)
        {
            vInput = Input.GetAxis("Vertical");
            hInput = Input.GetAxis("Horizontal");
            driftDown = Input.GetKeyDown(driftKey);
            driftHeld = Input.GetKey(driftKey);
            driftUp = Input.GetKeyUp(driftKey);
        }

        // V knockoutu se vstupy ignorují
        if (isKnockedOut)
        {
            vInput = 0f;
            hInput = 0f;
            driftDown = false;
            driftHeld = false;
        }

        // Drift: začne stiskem na zemi při zatáčení, po puštění vystřelí boost
        if (!isDrifting && driftDown && isGrounded && Mathf.Abs(hInput) > 0.1f)
        {
            isDrifting = true;
        }
        else if (isDrifting && (driftUp || !driftHeld))
        {
            isDrifting = false;
            current_speed = boost_speed;
        }
        // One-frame presses are used up here.
        driftDown = false;
        driftUp = false;

        current_max_speed = Mathf.Lerp(current_max_speed, desiredMaxSpeed, 2f * Time.deltaTime);
        // vInput may exceed 1 (the bot's rubber band), so the target may exceed the max.
        current_speed = Mathf.MoveTowards(current_speed, vInput * current_max_speed, acceleration * Time.deltaTime);

        if (isGrounded)
        {
            float turn = isDrifting ? drift_turn_speed : turn_speed;
            // Couvání otáčí řízení
            float direction = current_speed < 0f ? -1f : 1f;
            transform.Rotate(0f, hInput * turn * direction * Time.deltaTime, 0f, Space.World);
        }
    }

    void FixedUpdate()
    {
        if (rb == null) return;

        isGrounded = Physics.Raycast(transform.position, -transform.up, groundCheckDistance, groundMask);

        if (isGrounded)
        {
            // Dopředu jede rychlostí current_speed, bokem klouže jen tolik, kolik pustí grip
            Vector3 localVel = transform.InverseTransformDirection(rb.linearVelocity);
            float grip = isDrifting ? drift_grip : normal_grip;
            localVel.x *= 1f - Mathf.Clamp01(grip);
            localVel.z = current_speed;
            rb.linearVelocity = transform.TransformDirection(localVel);
        }
        else
        {
            // Ve vzduchu se vodorovná rychlost nechává, jen víc táhne dolů
            rb.AddForce(Vector3.down * extraAirGravity * airGravityMultiplier, ForceMode.Acceleration);
        }
    }

    public IEnumerator ApplyKnockout()
    {
        isKnockedOut = true;
        isDrifting = false;
        current_speed = 0f;
        if (rb != null) rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);

        yield return new WaitForSeconds(knockoutTime);

        isKnockedOut = false;
    }
}
