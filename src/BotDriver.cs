/*
 * Moves an AI car by setting its Rigidbody's horizontal velocity directly toward a chain of
 * WaypointNodes. Each frame Update first raycasts for ground and aligns the car's up axis to the
 * surface. It then recomputes a desired speed and turn rate from weather and active upgrades and
 * eases the current values toward them. Last, it steers and moves only while grounded. When within
 * 10 units horizontally of the current node, it advances to the node's next node.
 */
using UnityEngine;

public class BotDriver : MonoBehaviour
{
    [Header("Cesta a Navigace")]
    [Tooltip("Sem přetáhni úplně první bod (WaypointNode) na trati")]
    public WaypointNode currentTargetNode;

    [Header("Řízení a Fyzika")]
    public Rigidbody rb;
    public float baseMaxSpeed = 45f;
    public float turnSpeed = 5f; 
    public Transform raycastPoint;
    public LayerMask groundMask;

    [Header("Propojení na Systémy")]
    public WeatherManager weatherManager;
    
    private Upgrade_Jesterka jesterka;
    private Upgrade_Chrt chrt;
    private Upgrade_Kanec kanec;
    
    private float currentSpeed;
    private bool isGrounded;

    void Start()
    {
        if (rb == null) rb = GetComponent<Rigidbody>();
        
        jesterka = GetComponent<Upgrade_Jesterka>();
        chrt = GetComponent<Upgrade_Chrt>();
        kanec = GetComponent<Upgrade_Kanec>();
    }

    void Update()
    {
        CheckGround();
        ThinkAboutWeatherAndUpgrades();
        SteerAndMove();
    }

    void CheckGround()
    {
        RaycastHit hit;
        // The ray goes along the car's own down axis, and the car's up axis is slerped toward the
        // hit normal so it pitches with slopes.
        if (Physics.Raycast(raycastPoint.position, -transform.up, out hit, 2f, groundMask))
        {
            isGrounded = true;
            
            // Bot se plynule natáčí svahem nahoru a dolů
            Quaternion targetNormalRotation = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
            transform.rotation = Quaternion.Slerp(transform.rotation, targetNormalRotation, 10f * Time.deltaTime);
        }
        else
        {
            isGrounded = false;
        }
    }

    void ThinkAboutWeatherAndUpgrades()
    {
        float desiredSpeed = baseMaxSpeed;
        // The base turn rate is fixed at 5, and turnSpeed is eased toward the desired value every
        // frame, so its inspector value only matters at the start.
        float desiredTurnSpeed = 5f; 

        bool jesterkaActive = jesterka != null && jesterka.isUpgradeActive;
        bool chrtActive = chrt != null && chrt.isUpgradeActive;
        bool kanecActive = kanec != null && kanec.isUpgradeActive;

        if (weatherManager != null)
        {
            if (weatherManager.currentWeather == WeatherType.Rain)
            {
                if (jesterkaActive)
                {
                    desiredTurnSpeed = 8f; 
                }
                else
                {
                    // Rain without Upgrade_Jesterka gives 45 × 0.6 = 27 at the default base speed.
                    // Upgrade_Kanec's 0.85 below applies in any weather, so at night with it
                    // active the speed is 45 × 0.85 = 38.25.
                    desiredSpeed *= 0.6f; 
                    desiredTurnSpeed = 3f; 
                }
            }
            else if (weatherManager.currentWeather == WeatherType.Clear)
            {
                if (chrtActive) desiredSpeed *= 1.3f; 
            }
            else if (weatherManager.currentWeather == WeatherType.Night)
            {
                if (!kanecActive) desiredSpeed *= 0.8f; 
            }
        }

        if (kanecActive) desiredSpeed *= 0.85f;

        // currentSpeed starts at 0, so the bot accelerates from rest, closing the gap to the
        // desired speed at about 2 × deltaTime per frame.
        currentSpeed = Mathf.Lerp(currentSpeed, desiredSpeed, Time.deltaTime * 2f);
        turnSpeed = Mathf.Lerp(turnSpeed, desiredTurnSpeed, Time.deltaTime * 2f);
    }

    void SteerAndMove()
    {
        if (currentTargetNode == null || !isGrounded)
        {
            // In the air only a 10 units/s² downward boost is applied; steering and node progress
            // pause until landing.
            if (!isGrounded) rb.linearVelocity += Vector3.down * 10f * Time.deltaTime;
            return;
        }

        Vector3 targetPos = currentTargetNode.transform.position;
        
        // Směr čistě vodorovně, aby jel rovinou na místo
        Vector3 targetDir = (targetPos - transform.position).normalized;
        // Y is zeroed after normalizing, so the vector can be shorter than 1. LookRotation only
        // needs its direction, and the zero check covers a target straight above or below.
        targetDir.y = 0; 

        // Natáčí se stejně rychle do zatáček i do kopců
        if (targetDir != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(targetDir);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, turnSpeed * Time.deltaTime);
        }

        Vector3 moveDir = transform.forward * currentSpeed;
        // Vertical velocity is kept so gravity and ramps still act, while horizontal velocity is
        // overwritten every frame.
        rb.linearVelocity = new Vector3(moveDir.x, rb.linearVelocity.y, moveDir.z);

        // Úspěšné trefení bodu (použito horizontální měření 2D pro správný čas bez ohledu na skoky)
        float horizontalDist = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(targetPos.x, targetPos.z));
        // A fixed 10-unit radius is used. If GetNextNode returns null, SteerAndMove returns early
        // from then on.
        if (horizontalDist < 10f)
        {
            currentTargetNode = currentTargetNode.GetNextNode();
        }
    }
}
