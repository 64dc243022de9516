/*
 * Abstract ScriptableObject base for items; itemType's only value is Default.
 */
using UnityEngine;

public enum itemType
{
    Default
}

public abstract class ItemObject : ScriptableObject
{
    public itemType type;
}
