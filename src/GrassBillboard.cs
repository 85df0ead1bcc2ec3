using UnityEngine;

public class GrassBillboard : MonoBehaviour
{
    private Transform camTransform;

    /// <summary>
    /// Camera.main is looked up once; a camera created later is not picked up.
    /// </summary>
    void Start()
    {
        // Cachujeme transformaci hlavní kamery, abychom ji nemuseli hledat v každém framu
        if (Camera.main != null)
        {
            camTransform = Camera.main.transform;
        }
    }

    void LateUpdate()
    {
        if (camTransform == null) return;

        // Vypočítáme bod, který je orientován horizontálně ke kameře
        Vector3 lookPos = transform.position + camTransform.forward;
        
        // Zamkneme osu Y (aby se to netočilo nahoru/dolů)
        lookPos.y = transform.position.y;
        
        // Otočíme objekt tak, aby se díval tímto bodem -> simuluje Billboard efekt
        transform.LookAt(lookPos);
    }
}
