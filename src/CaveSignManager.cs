/*
 * Shows an animal icon on each of two cave-entrance signs. It maps each UpgradeType to one of
 * three sprites, and a sign is skipped if its renderer is unassigned.
 */
using UnityEngine;

public class CaveSignManager : MonoBehaviour
{
    [Header("Cedule u vchodů (SpriteRenderers)")]
    public SpriteRenderer leftSign;
    public SpriteRenderer rightSign;

    [Header("Ikonky Zvířat")]
    public Sprite houndSprite;
    public Sprite lizardSprite;
    public Sprite boarSprite;

    public void UpdateSigns(UpgradeType leftType, UpgradeType rightType)
    {
        if (leftSign != null) leftSign.sprite = GetSprite(leftType);
        if (rightSign != null) rightSign.sprite = GetSprite(rightType);
    }

    private Sprite GetSprite(UpgradeType type)
    {
        switch (type)
        {
            case UpgradeType.Hound: return houndSprite;
            case UpgradeType.Lizard: return lizardSprite;
            case UpgradeType.Boar: return boarSprite;
            // None, or any other value, gives a null sprite, which leaves that sign with no icon.
            default: return null;
        }
    }
}
