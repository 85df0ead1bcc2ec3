/*
 * Drives an arcade car whose motion comes from a separate physics sphere, while this object and
 * its visual model only follow and present it. FixedUpdate raycasts for ground and, when grounded,
 * pushes the sphere along the visual model's forward axis and tilts the model to the ground
 * normal. In the air it adds extra downward pull and levels the model. Update copies the sphere's
 * position onto this object, turns the model from steering input and syncs the sphere's yaw to it.
 * It then leans the body into turns and animates the wheels.
 */
using UnityEngine;

public class ArcadeCarController : MonoBehaviour
{
    [Header("Propojení")]
    public Rigidbody sphereRB;
    public Transform carVisual;
    [Tooltip("Sem přetáhni 3D model těla auta (bez kol), který se má naklánět do zatáček")]
    public Transform carBody; 

    [Header("Kola - Zatáčení")]
    public Transform[] steeringParents; 

    [Header("Kola - Točení")]
    public Transform[] rollingMeshes; 

    [Header("Výkon a ovládání")]
    public float forwardSpeed = 50f;
    public float reverseSpeed = 20f;
    public float turnSpeed = 150f;
    public float modifiedDrag = 3f; 

    [Header("Arkádový náklon")]
    public float maxTiltAngle = 15f; // Maximální náklon
    public float tiltSpeed = 5f;     // Rychlost reakce na volant
    public float maxWheelSteer = 30f;

    [Header("Detekce země")]
    public LayerMask groundLayer;
    public Transform raycastPoint;

    private float moveInput;
    private float turnInput;
    private bool isGrounded;

    void Start()
    {
        // Fyzikální koule se odpojí od auta a pohybuje se samostatně
        sphereRB.transform.parent = null; 
        
        // Koule se nesmí převracet kolem os X a Z
        sphereRB.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ; 
    }

    void Update()
    {
        moveInput = Input.GetAxis("Vertical");
        turnInput = Input.GetAxis("Horizontal");

        // Auto následuje pozici fyzikální koule
        transform.position = sphereRB.transform.position;

        float currentSpeed = sphereRB.linearVelocity.magnitude;
        // Below 0.5 units/s the car cannot turn, so it never spins in place. speedFactor ramps the
        // turn rate up to full at 5 units/s, so at 2.5 units/s it turns at half rate.
        if (currentSpeed > 0.5f)
        {
            // A negative dot product means the sphere is rolling backwards, so steering is
            // inverted, as in a real reversing car.
            float directionMultiplier = Vector3.Dot(carVisual.forward, sphereRB.linearVelocity) >= 0 ? 1 : -1;
            float speedFactor = Mathf.Clamp01(currentSpeed / 5f);
            
            carVisual.Rotate(Vector3.up, turnInput * turnSpeed * speedFactor * directionMultiplier * Time.deltaTime, Space.World);
            // Only yaw is copied to the sphere, and its X/Z rotation is frozen in Start, so the
            // force direction stays level.
            sphereRB.MoveRotation(Quaternion.Euler(0, carVisual.eulerAngles.y, 0));
        }

        // --- VIZUÁLNÍ NÁKLON KAROSERIE (Z-OSA) ---
        if (carBody != null)
        {
            // Vypočítá náklon podle volantu a rychlosti auta
            float targetTilt = turnInput * maxTiltAngle * Mathf.Clamp01(currentSpeed / 10f);
            
            // Náklon kolem lokální osy Z (směr dopředu)
            Quaternion targetRot = Quaternion.Euler(0f, 0f, -targetTilt);
            
            // Plynulé najíždění do náklonu do zatáčky
            carBody.localRotation = Quaternion.Lerp(carBody.localRotation, targetRot, Time.deltaTime * tiltSpeed);
        }

        AnimateWheels();
    }

    void FixedUpdate()
    {
        // The hit is reused below for the slope normal, and it is only meaningful when the ray
        // hits within 1.5 units.
        isGrounded = Physics.Raycast(raycastPoint.position, -Vector3.up, out RaycastHit hit, 1.5f, groundLayer);

        if (isGrounded)
        {
            sphereRB.linearDamping = modifiedDrag; 
            
            // With zero input the force is zero whichever speed is picked, so the reverse value
            // only matters for negative input.
            float currentEngine = (moveInput > 0) ? forwardSpeed : reverseSpeed;
            sphereRB.AddForce(carVisual.forward * moveInput * currentEngine, ForceMode.Acceleration);

            // Forward is projected onto the ground plane so the model pitches with the slope but
            // keeps its heading. It is blended at 10 × fixedDeltaTime per step.
            Vector3 groundSlopeDir = Vector3.ProjectOnPlane(carVisual.forward, hit.normal).normalized;
            Quaternion targetVisualRot = Quaternion.LookRotation(groundSlopeDir, hit.normal);
            carVisual.rotation = Quaternion.Lerp(carVisual.rotation, targetVisualRot, Time.fixedDeltaTime * 10f);
        }
        else
        {
            // Airborne, damping drops to 0.1 and an extra 30 units/s² pulls the sphere down on top
            // of normal gravity.
            sphereRB.linearDamping = 0.1f; 
            sphereRB.AddForce(Vector3.down * 30f, ForceMode.Acceleration); 

            // Ve vzduchu se auto vyrovnává, abys nejel v laufu
            Quaternion uprightRot = Quaternion.FromToRotation(carVisual.up, Vector3.up) * carVisual.rotation;
            carVisual.rotation = Quaternion.Lerp(carVisual.rotation, uprightRot, Time.fixedDeltaTime * 5f);
        }
    }

    /// <summary>
    /// Steering wheels get an absolute local yaw of turnInput × maxWheelSteer, so full input gives
    /// 30°. Rolling wheels spin speed × 360 / 5 degrees per second, so at 10 units/s they turn
    /// 720°/s. Here direction uses a strict &gt; 0, unlike Update's &gt;= 0.
    /// </summary>
    void AnimateWheels()
    {
        foreach (Transform steerWheel in steeringParents)
        {
            if (steerWheel != null)
            {
                steerWheel.localEulerAngles = new Vector3(0f, turnInput * maxWheelSteer, 0f);
            }
        }

        float currentSpeed = sphereRB.linearVelocity.magnitude;
        float direction = Vector3.Dot(carVisual.forward, sphereRB.linearVelocity) > 0 ? 1f : -1f;
        float rotationSpeed = currentSpeed * direction * 360f * Time.deltaTime / 5f; 

        foreach (Transform wheel in rollingMeshes)
        {
            if (wheel != null)
            {
                wheel.Rotate(Vector3.right, rotationSpeed, Space.Self);
            }
        }
    }
}
