using UnityEngine;

// Tento skript by měl být přidán hlavnímu objektu auta (např. do rootu auta se skriptem Player.cs nebo botem)
public class VehicleBlobShadow : MonoBehaviour
{
    /// <summary>
    /// The shadow visual should not be a child that inherits the car's rotation and scale, since
    /// position, rotation and scale are set in world terms here.
    /// </summary>
    [Header("Reference")]
    [Tooltip("Samotný 2D objekt stínu (Quad nebo Sprite) pod autem")]
    public Transform shadowVisual; 
    [Tooltip("Bod na spodku auta, odkud měříme vzdálenost k zemi (např. mezi koly)")]
    public Transform castPoint; 

    [Header("Nastavení Fyziky/Reality")]
    public LayerMask groundMask; 
    [Tooltip("Jak vysoko musí auto vyskočit, aby stín úplně zmizel")]
    public float maxDistance = 5f;
    [Tooltip("Minimální průhlednost stínu ve výšce (např. 0.1f)")]
    public float minAlpha = 0.1f;
    
    [Tooltip("Zabrání blikání stínu (Z-Fighting), když leží na zemi")]
    public float offsetFromGround = 0.05f; 

    [Tooltip("Základní velikost stínu, když auto stojí na zemi")]
    private Vector3 originalScale; 
    private Material shadowMaterial;

    void Start()
    {
        if (shadowVisual != null)
        {
            originalScale = shadowVisual.localScale;
            
            // Zkusíme najít komponentu, pokud je to Quad
            MeshRenderer renderer = shadowVisual.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                // Pozor: .material vytvoří instanci, což je dobré pro individuální stíny
                shadowMaterial = renderer.material; 
            }
        }
    }

    void Update()
    {
        // A zero mask would hit nothing, so the update is skipped.
        if (shadowVisual == null || castPoint == null || groundMask == 0) return;

        RaycastHit hit;
        // Vystřelí paprsek ze spodku auta dolů
        if (Physics.Raycast(castPoint.position, Vector3.down, out hit, 100f, groundMask))
        {
            shadowVisual.gameObject.SetActive(true);
            
            // 1. Pozice: Na místo dopadu + malý odstup od země
            shadowVisual.position = hit.point + Vector3.up * offsetFromGround;

            // 2. Natočení: Aby stín seděl kolmo k terénu (vyrovnal se s tvarem kopce)
            shadowVisual.rotation = Quaternion.LookRotation(Vector3.forward, hit.normal);
            // LookRotation makes the local up axis the surface normal; the extra 90° about X tilts
            // a quad so its face lies along the ground.
            shadowVisual.Rotate(90f, 0f, 0f); 

            // 3. SCALE & FADE OUT podle výšky (hit.distance = výška nad zemí)
            float distFactor = Mathf.Clamp01(hit.distance / maxDistance);
            
            // Zvětšení s výškou
            shadowVisual.localScale = originalScale + (Vector3.one * (distFactor * 2f));

            // Průhlednost s výškou (předpokladem je transparentní shader materiálu)
            if (shadowMaterial != null) 
            {
                // Only alpha changes; the fade works only if the material's shader uses alpha.
                Color c = shadowMaterial.color;
                c.a = Mathf.Lerp(1f, minAlpha, distFactor);
                shadowMaterial.color = c;
            }
        }
        else
        {
            // Pokud auto letí do výšky a už pod nimi není terén (nebo mimo 100m)
            shadowVisual.gameObject.SetActive(false);
        }
    }
}
