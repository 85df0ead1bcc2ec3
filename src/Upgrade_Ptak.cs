using UnityEngine;

/// <summary>
/// Unlike the other upgrades this one has no active flag: it takes effect on Start and is undone
/// only in OnDestroy.
/// </summary>
public class Upgrade_Ptak : MonoBehaviour
{
    Player p;
    Rigidbody rb;
    float origMaxSpeed;
    float origAirGravity;

    void Start()
    {
        p = GetComponent<Player>();
        rb = GetComponent<Rigidbody>();
        
        // Originals are saved before modification so OnDestroy can restore them.
        origMaxSpeed = p.desiredMaxSpeed;
        origAirGravity = p.airGravityMultiplier;

        // Ptak balanc: brzdí o 5 m/s, ale je skvělý ve vzduchu
        p.desiredMaxSpeed -= 5f;
        p.airGravityMultiplier = 0.6f; // Padá pomaleji

        // Okamžité zpomalení hned při startu
        p.current_max_speed = p.desiredMaxSpeed;
    }

    void FixedUpdate()
    {
        if (!p.isGrounded)
        {
            Vector3 v = rb.linearVelocity;
            // Zachová si vertikální rychlost (gravitaci)
            float verticalSpeed = v.y;
            
            // Ve vzduchu jde vždy rovně podle auta
            Vector3 targetVelocity = transform.forward * new Vector3(v.x, 0f, v.z).magnitude;
            targetVelocity.y = verticalSpeed;
            
            // Steers the horizontal velocity toward the car's facing while keeping vertical speed;
            // rate 2.5 per second closes about 5% of the gap per 50 Hz physics step.
            rb.linearVelocity = Vector3.Lerp(v, targetVelocity, 2.5f * Time.fixedDeltaTime);
        }
    }

    void OnDestroy()
    {
        // Vrací zpět normál
        if (p != null)
        {
            p.desiredMaxSpeed = origMaxSpeed;
            p.airGravityMultiplier = origAirGravity;
            // The current cap is reset immediately rather than easing back.
            p.current_max_speed = p.desiredMaxSpeed;
        }
    }
}
