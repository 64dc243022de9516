/*
 * Turns a four-bit neighbour mask into one road mesh. SetShape picks a prefab and a Y rotation for
 * the mask, and ApplyVisual swaps the previous child visual for a new instance. The mask bits are
 * N=1, E=2, S=4, W=8, as MainRoadManager.UpdateRoadAt builds them, so each value from 0 to 15 has
 * its own branch. Each shape's offset is added to a base angle, so one prefab can be turned to
 * face every direction.
 */
using UnityEngine;

public class MainRoadTile : MonoBehaviour
{
    [Header("Road variants (main roads)")]
    public GameObject straightPrefab;
    public GameObject curvePrefab;
    public GameObject deadEndPrefab;
    public GameObject tJunctionPrefab;
    public GameObject crossingPrefab;

    [Tooltip("Extra rotatie-offset voor alle straights (graden)")]
    float straightRotationOffsetY = 0;
    [Header("Tuning")]
    [Tooltip("Extra rotatie-offset voor alle bochten (graden)")]
    float curveRotationOffsetY = 90;
    [Tooltip("Extra rotatie-offset voor alle T-junctions (graden)")]
    float tRotationOffsetY = 90f;
    [Tooltip("Extra rotatie-offset voor alle dead-ends (graden)")]
    float deadEndRotationOffsetY = 180f;

    [Header("Visual offset")]
    public float yOffset = -0.1f;

    [HideInInspector] public Vector2Int GridPosition;

    private GameObject _currentVisual;

    public void SetShape(int mask)
    {
        GameObject prefab = null;
        float rotY = 0f;

        if (mask == 0)
        {
            // Island: no connections → default to straight
            prefab = straightPrefab;
            rotY = straightRotationOffsetY;
        }
        else if (mask == 1)
        {
            // N only
            prefab = deadEndPrefab;
            // Example: mask 1 gives 180 + 180 = 360 degrees, which faces the same way as 0.
            rotY = 180f + deadEndRotationOffsetY;
        }
        else if (mask == 2)
        {
            // E only
            prefab = deadEndPrefab;
            rotY = -90f + deadEndRotationOffsetY;
        }
        else if (mask == 4)
        {
            // S only
            prefab = deadEndPrefab;
            rotY = 0f + deadEndRotationOffsetY;
        }
        else if (mask == 8)
        {
            // W only
            prefab = deadEndPrefab;
            rotY = 90f + deadEndRotationOffsetY;
        }
        else if (mask == 5 || mask == 10)
        {
            // Straight roads
            prefab = straightPrefab;

            if (mask == 5) // N-S
            {
                rotY = 0f + straightRotationOffsetY;
            }
            else // mask == 10 → E-W
            {
                rotY = 90f + straightRotationOffsetY;
            }
        }
        else if (mask == 3)
        {
            // N + E
            prefab = curvePrefab;
            // Curves step 90 degrees at a time through N+E, E+S, S+W and W+N. With the 90 offset,
            // mask 6 ends at 90 + 90 = 180.
            rotY = 0f + curveRotationOffsetY;
        }
        else if (mask == 6)
        {
            // E + S
            prefab = curvePrefab;
            rotY = 90f + curveRotationOffsetY;
        }
        else if (mask == 12)
        {
            // S + W
            prefab = curvePrefab;
            rotY = 180f + curveRotationOffsetY;
        }
        else if (mask == 9)
        {
            // W + N
            prefab = curvePrefab;
            rotY = 270f + curveRotationOffsetY;
        }
        else if (mask == 11)
        {
            // N + E + W (missing S)
            prefab = tJunctionPrefab;
            rotY = 0f + tRotationOffsetY;
        }
        else if (mask == 7)
        {
            // N + E + S (missing W)
            prefab = tJunctionPrefab;
            rotY = 90f + tRotationOffsetY;
        }
        else if (mask == 14)
        {
            // E + S + W (missing N)
            prefab = tJunctionPrefab;
            rotY = 180f + tRotationOffsetY;
        }
        else if (mask == 13)
        {
            // N + S + W (missing E)
            prefab = tJunctionPrefab;
            rotY = 270f + tRotationOffsetY;
        }
        else if (mask == 15)
        {
            // All 4 connections
            prefab = crossingPrefab;
            // The crossing looks the same from all four sides, so no offset is applied.
            rotY = 0f;
        }
        else
        {
            // Fallback (shouldn't happen, but just in case)
            prefab = straightPrefab;
            rotY = straightRotationOffsetY;
        }

        ApplyVisual(prefab, rotY);
    }

    void ApplyVisual(GameObject prefab, float rotationY)
    {
        // A missing prefab leaves the current visual in place rather than clearing the tile.
        if (prefab == null) return;

        if (_currentVisual != null)
            Destroy(_currentVisual);

        // Spawned as a child at the tile position, lowered by yOffset on world Y, so it moves and
        // is destroyed together with the tile.
        _currentVisual = Instantiate(
            prefab,
            transform.position + new Vector3(0f, yOffset, 0f),
            Quaternion.Euler(0f, rotationY, 0f),
            transform
        );
    }
}
