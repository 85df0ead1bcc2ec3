using UnityEngine;

public class DrakBarrel : MonoBehaviour
{
    /// <summary>
    /// Knocks out any Player hit directly, removes objects on the "Prekazka" layer, and always
    /// destroys the barrel on first contact.
    /// </summary>
    private void OnCollisionEnter(Collision col)
    {
        // Pokud narazí do hráče nebo bota
        Player p = col.gameObject.GetComponent<Player>();
        if (p != null)
        {
            if (!p.isKnockedOut)
            {
                // Started on the Player, so the knockout continues after the barrel is destroyed.
                p.StartCoroutine(p.ApplyKnockout());
            }
        }

        // Překážku, do které sudek narazí, zničíme
        if (col.gameObject.layer == LayerMask.NameToLayer("Prekazka"))
        {
            Destroy(col.gameObject);
        }

        // Zničit sudek po nárazu
        Destroy(gameObject);
    }
}
