/*
 * Defines a ScriptableObject inventory item, creatable from the asset menu, that holds build cost,
 * home count and yearly per-household and total consumption and production. Awake tags it as the
 * Default item type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Default Object", menuName = "Inventory System/Items/Default")]
public class DefaultObject : ItemObject
{
    [Header("General")]
    public int bouwkosten;
    public int aantalWoningen;
    public int jaarlijkseConsumptiePerHuishouden;
    public int jaarlijkseProductiePerHuishouden;
    public int jaarlijkseConsumptieTotaal;
    public int jaarlijkseProductieTotaal;

    public void Awake()
    {
        type = itemType.Default;
    }
}
