using UnityEngine;

/// <summary>
/// Throws a barrel on shootKey with a 2.5 second cooldown; prefab and spawn point come from the
/// UpgradeManager on the same object.
/// </summary>
public class Upgrade_Drak : MonoBehaviour
{
    public KeyCode shootKey = KeyCode.F;
    private Player p;
    private UpgradeManager manager;
    private float shootCooldown = 0f;

    void Start()
    {
        p = GetComponent<Player>();
        manager = GetComponent<UpgradeManager>();
    }

    void Update()
    {
        // Cooldown logika, aby si hráč neházel sudy jak MegaBuster 3000
        if (shootCooldown > 0) 
        {
            shootCooldown -= Time.deltaTime;
        }

        // Input is read directly, so this suits only the human-driven kart.
        if (Input.GetKeyDown(shootKey) && shootCooldown <= 0f && !p.isKnockedOut)
        {
            Shoot();
        }
    }

    private void Shoot()
    {
        // Cooldown starts even if the prefab or shoot point is missing.
        shootCooldown = 2.5f; 
        if (manager.barrelPrefab != null && manager.shootPoint != null)
        {
            // Vygeneruj drak sudek ve směru jízdy
            GameObject obj = Instantiate(manager.barrelPrefab, manager.shootPoint.position, manager.shootPoint.rotation);
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            
            // Balistická dráha = rychlost tvého vozu + silný vektor dopředu + trocha vzhůru
            if (rb != null)
            {
                // The kart's own velocity is added so the barrel does not fall behind a moving
                // kart.
                rb.linearVelocity = p.GetComponent<Rigidbody>().linearVelocity + (manager.shootPoint.forward * 100f) + (Vector3.up * 8f);
            }
            
            // Malý zpětný ráz za výstřel (-35 rychlosti)
            p.current_speed -= 35f; 
        }
    }
}
