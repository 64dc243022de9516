/*
 * Lays a ring of small road tiles around each building placed on the grid. For each built object,
 * a coroutine waits briefly for the grid manager, works out the building's footprint in grid
 * cells, scales it onto a finer micro grid of segmentsPerCell cells per side, and marks every
 * micro cell bordering the footprint as road. Each road cell's tile and rotation come from a
 * four-bit mask of which neighbours hold road. A second pass re-evaluates cells up to two steps
 * out, so tiles placed earlier, including rings of other buildings, take their final shape. All
 * road cells live in one dictionary keyed by micro coordinate and shared across buildings.
 */
using System.Collections.Generic;
using SoulGames.EasyGridBuilderPro;
using UnityEngine;

public class BuildingRoadRingManager : MonoBehaviour
{
    /// <summary>
    /// An entry replaces the computed footprint for buildings of the same type, and the first
    /// matching entry in sizeOverrides wins.
    /// </summary>
    [System.Serializable]
    public class BuildingSizeOverride
    {
        public BuildableGridObjectTypeSO type;
        public Vector2Int sizeInCells = Vector2Int.one;
    }

    [Header("Optional size overrides")]
    public BuildingSizeOverride[] sizeOverrides;

    [Header("Grid settings")]
    [Tooltip("Hoeveel kleine wegsegmenten per gridcel-zijde")]
    public int segmentsPerCell = 3;

    [Tooltip("Laat leeg om automatisch MultiGridManager.Instance.activeGridSystem te gebruiken")]
    public EasyGridBuilderPro gridSystem;

    [Header("Road prefabs (kleine straten rondom gebouwen)")]
    public GameObject straightPrefab;
    public GameObject curvePrefab;
    public GameObject deadEndPrefab;
    public GameObject tJunctionPrefab;
    public GameObject crossingPrefab;

    [Header("Optioneel")]
    [Range(0f, 1f)]
    public float zebraChance = 0.1f;
    public GameObject zebraStraightPrefab;

    [Header("Offset")]
    // dit is een XZ-offset; Y laat je op 0 zodat de straten op de grid-laag blijven
    public Vector3 worldOffset = Vector3.zero;

    [Header("Visual tuning")]
    [Range(0.1f, 2f)]
    public float ringScale = 1f;

    [Header("Rotation tuning")]
    public float curveRotationOffsetY = 0f;

    /// <summary>
    /// Both sizes are set in Awake; a cell size of 3 with segmentsPerCell of 3 gives micro cells of
    /// 1 unit.
    /// </summary>
    private float macroCellSize;
    private float microCellSize;

    /// <summary>
    /// hasRoad decides whether the cell counts as a neighbour, and instance holds the tile
    /// currently spawned for it.
    /// </summary>
    private class RoadCell
    {
        public bool hasRoad;
        public GameObject instance;
    }

    /// <summary>
    /// Entries are never removed, and a cell stops being road only by having hasRoad cleared.
    /// </summary>
    private Dictionary<Vector2Int, RoadCell> roadGrid = new Dictionary<Vector2Int, RoadCell>();

    void Awake()
    {
        // If no grid system is found, the component disables itself before subscribing, so it
        // handles no build events.
        if (gridSystem == null && MultiGridManager.Instance != null)
            gridSystem = MultiGridManager.Instance.activeGridSystem;

        if (gridSystem == null)
        {
            Debug.LogError("[RoadRing] Geen gridSystem gevonden; vul hem handmatig in.");
            enabled = false;
            return;
        }

        macroCellSize = gridSystem.GetGridCellSize();
        microCellSize = macroCellSize / segmentsPerCell;

        // This subscription to the static event is paired with the unsubscribe in OnDestroy, so a
        // destroyed manager is not called.
        BuildableGridObject.OnBuildableGridObjectBuilt += OnBuildableBuilt;
        Debug.Log($"[RoadRing] Init: macroCellSize={macroCellSize}, microCellSize={microCellSize}, segmentsPerCell={segmentsPerCell}");
    }

    void OnDestroy()
    {
        BuildableGridObject.OnBuildableGridObjectBuilt -= OnBuildableBuilt;
    }

    void OnBuildableBuilt(BuildableGridObject bgo)
    {
        Debug.Log($"[RoadRing] OnBuildableBuilt called for {bgo.name}");
        // Each built object gets its own coroutine, so several buildings placed close together are
        // processed independently.
        StartCoroutine(HandleBuiltObjectDelayed(bgo));
    }

    private System.Collections.IEnumerator HandleBuiltObjectDelayed(BuildableGridObject bgo)
    {
        // wacht tot MultiGridManager en activeGridSystem klaar zijn
        int safety = 0;
        // The wait lasts at most 5 frames and ends early if the building is destroyed, after which
        // processing continues either way.
        while (bgo != null
            && (MultiGridManager.Instance == null
                || MultiGridManager.Instance.activeGridSystem == null)
            && safety < 5)
        {
            safety++;
            yield return null;
        }

        // Unity's null check also catches a building destroyed during the wait.
        if (bgo == null)
        {
            Debug.LogWarning("[RoadRing] BGO was destroyed before processing");
            yield break;
        }

        Debug.Log($"[RoadRing] Processing built object {bgo.name}");

        // Macro grid origin
        Vector2Int baseOrigin = bgo.GetGridOrigin();

        // Macro grid system + cellsize
        EasyGridBuilderPro sys = bgo.GetOwnGridSystem();
        // The building's own grid system is preferred, but it only feeds the footprint size;
        // MicroToWorld still uses the gridSystem and microCellSize chosen in Awake.
        if (sys == null && MultiGridManager.Instance != null)
            sys = MultiGridManager.Instance.activeGridSystem;
        if (sys == null)
        {
            Debug.LogWarning("[RoadRing] No grid system found, aborting road placement");
            yield break;
        }
        float macroCell = sys.GetGridCellSize();

        // Bepaal de footprint van het gebouw in macro cellen
        var type = bgo.GetBuildableGridObjectTypeSO();
        Vector2Int size = Vector2Int.one;
        bool foundOverride = false;

        if (sizeOverrides != null)
        {
            foreach (var ov in sizeOverrides)
            {
                if (ov != null && ov.type == type)
                {
                    size = ov.sizeInCells;
                    foundOverride = true;
                    break;
                }
            }
        }

        if (!foundOverride)
        {
            try
            {
                // A thrown exception or a non-positive result falls back to 1×1, while override
                // sizes are used without this check.
                size = type.CalculatePlacedObjectSize(macroCell);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[RoadRing] CalculatePlacedObjectSize failed for {bgo.name}, fallback to 1x1: {ex.Message}");
                size = Vector2Int.one;
            }

            if (size.x <= 0 || size.y <= 0)
            {
                size = Vector2Int.one;
            }
        }

        int widthCells  = size.x;
        int heightCells = size.y;

        // The grid origin is the footprint's minimum corner and its y is the Z axis, so origin
        // (4,2) with size 2×3 covers x 4–5 and z 2–4.
        int minMacroX = baseOrigin.x;
        int maxMacroX = baseOrigin.x + widthCells - 1;
        int minMacroZ = baseOrigin.y;
        int maxMacroZ = baseOrigin.y + heightCells - 1;

        Debug.Log($"[RoadRing] Macro footprint for {bgo.name}: x:{minMacroX}-{maxMacroX}, y:{minMacroZ}-{maxMacroZ} (width={widthCells}, height={heightCells})");

        // Converteer naar micro-grid indices
        int minMicroX = minMacroX * segmentsPerCell;
        // With segmentsPerCell of 3, macro x 4–5 becomes micro 12–17 (4·3 to 6·3-1), and z 2–4
        // becomes 6–14.
        int maxMicroX = (maxMacroX + 1) * segmentsPerCell - 1;
        int minMicroZ = minMacroZ * segmentsPerCell;
        int maxMicroZ = (maxMacroZ + 1) * segmentsPerCell - 1;

        Debug.Log($"[RoadRing] Micro footprint for {bgo.name}: x:{minMicroX}-{maxMicroX}, y:{minMicroZ}-{maxMicroZ}");

        // Ring van micro-cellen op rand van footprint
        for (int x = minMicroX - 1; x <= maxMicroX + 1; x++)
        {
            // The ring is one micro cell wide, including corners; for the example it spans x 11–18
            // and z 5–15, which gives 88 cells minus the 54 inside, or 34 road cells.
            for (int y = minMicroZ - 1; y <= maxMicroZ + 1; y++)
            {
                bool inside = (x >= minMicroX && x <= maxMicroX && y >= minMicroZ && y <= maxMicroZ);
                if (inside) continue;

                Vector2Int microCell = new Vector2Int(x, y);
                // Each cell is refreshed as soon as it is marked, before its later neighbours
                // exist, so early tiles may get the wrong shape until the second pass.
                AddOrUpdateRoadCell(microCell);
            }
        }

        // Her-run segment-check voor de ring-rand
        for (int x = minMicroX - 2; x <= maxMicroX + 2; x++)
        {
            // The pass reaches two cells out so that road cells adjoining the ring, such as those
            // of earlier buildings, also pick up their new neighbours; cells without road are
            // skipped inside RefreshRoadCell.
            for (int y = minMicroZ - 2; y <= maxMicroZ + 2; y++)
            {
                Vector2Int cell = new Vector2Int(x, y);
                RefreshRoadCell(cell);
            }
        }
    }
    

    private void AddOrUpdateRoadCell(Vector2Int microCell)
    {
        RoadCell rc;
        // Both branches end with hasRoad true, whether the cell is new or was cleared earlier.
        if (!roadGrid.TryGetValue(microCell, out rc))
        {
            rc = new RoadCell { hasRoad = true };
            roadGrid[microCell] = rc;
        }
        else
        {
            rc.hasRoad = true;
        }

        RefreshRoadCell(microCell);
    }

    private void RefreshRoadCell(Vector2Int microCell)
    {
        RoadCell rc;
        if (!roadGrid.TryGetValue(microCell, out rc) || !rc.hasRoad)
            return;

        // The bits are up (+y) 1, right (+x) 2, down 4 and left 8, so a cell with roads above and
        // to the right gets mask 3, a curve.
        int mask = 0;
        if (HasRoadAt(microCell + Vector2Int.up))    mask |= 1;
        if (HasRoadAt(microCell + Vector2Int.right)) mask |= 2;
        if (HasRoadAt(microCell + Vector2Int.down))  mask |= 4;
        if (HasRoadAt(microCell + Vector2Int.left))  mask |= 8;

        GameObject prefab;
        float rotationY;
        GetPrefabAndRotationForMask(mask, out prefab, out rotationY);

        // Since every mask maps to a prefab, null only happens when one of the five road prefabs
        // is unassigned; the cell then loses its tile and stops counting as road.
        if (prefab == null)
        {
            if (rc.instance != null)
            {
                Destroy(rc.instance);
                rc.instance = null;
            }
            rc.hasRoad = false;
            return;
        }

        // The tile is always destroyed and recreated, so each refresh picks the zebra variant for
        // straights again.
        if (rc.instance != null)
        {
            Destroy(rc.instance);
            rc.instance = null;
        }

        Vector3 worldPos = MicroToWorld(microCell);
        Quaternion rot = Quaternion.Euler(0f, rotationY, 0f);

        // Tiles are parented to this manager.
        rc.instance = Instantiate(prefab, worldPos, rot, transform);
    }

    private bool HasRoadAt(Vector2Int microCell)
    {
        RoadCell rc;
        return roadGrid.TryGetValue(microCell, out rc) && rc.hasRoad;
    }

    private Vector3 MicroToWorld(Vector2Int microCell)
    {
        // Positions start from the grid's origin and use micro-cell centres, and ringScale scales
        // spacing only, so cell 12 with size 1 lies at origin.x + 12.5, or +6.25 at ringScale 0.5.
        Vector3 origin = gridSystem.transform.position;
        float scaledMicro = microCellSize * ringScale;

        float x = origin.x + (microCell.x + 0.5f) * scaledMicro;
        float z = origin.z + (microCell.y + 0.5f) * scaledMicro;

        return new Vector3(x, origin.y, z);
    }

    private void GetPrefabAndRotationForMask(int mask, out GameObject prefab, out float rotationY)
    {
        prefab = null;
        // Only mask 0 and the curve cases add curveRotationOffsetY; every other case overwrites
        // rotationY with a fixed angle.
        rotationY = 0f + curveRotationOffsetY;

        if (straightPrefab == null || curvePrefab == null || deadEndPrefab == null || tJunctionPrefab == null || crossingPrefab == null)
        {
            Debug.LogError("[RoadRing] One or more road prefabs not assigned!");
            return;
        }

        // An isolated cell with no road neighbours gets a straight tile.
        if (mask == 0)
        {
            prefab = ChooseStraightPrefab();
            rotationY = 0f + curveRotationOffsetY;
            return;
        }

        // A dead end is turned toward its single neighbour; for example, mask 1 (road above)
        // rotates 180°.
        if (mask == 1) { prefab = deadEndPrefab; rotationY = 180f; return; }
        if (mask == 2) { prefab = deadEndPrefab; rotationY = -90f; return; }
        if (mask == 4) { prefab = deadEndPrefab; rotationY = 0f; return; }
        if (mask == 8) { prefab = deadEndPrefab; rotationY = 90f; return; }

        // Mask 5 (up and down) gives 0° and mask 10 (right and left) gives 90°.
        if (mask == 5 || mask == 10) { prefab = ChooseStraightPrefab(); rotationY = mask == 5 ? 0f : 90f; return; }

        // The curves are 3 (up+right), 6 (right+down), 12 (down+left) and 9 (left+up), stepping by
        // 90°.
        if (mask == 3) { prefab = curvePrefab; rotationY = 0f + curveRotationOffsetY; return; }
        if (mask == 6) { prefab = curvePrefab; rotationY = 90f + curveRotationOffsetY; return; }
        if (mask == 12) { prefab = curvePrefab; rotationY = 180f + curveRotationOffsetY; return; }
        if (mask == 9) { prefab = curvePrefab; rotationY = 270f + curveRotationOffsetY; return; }

        // Each T-junction is named by its open side: 11 lacks down, 7 lacks left, 14 lacks up and
        // 13 lacks right.
        if (mask == 11) { prefab = tJunctionPrefab; rotationY = 0f; return; }
        if (mask == 7) { prefab = tJunctionPrefab; rotationY = 90f; return; }
        if (mask == 14) { prefab = tJunctionPrefab; rotationY = 180f; return; }
        if (mask == 13) { prefab = tJunctionPrefab; rotationY = 270f; return; }

        if (mask == 15) { prefab = crossingPrefab; rotationY = 0f; return; }

        prefab = ChooseStraightPrefab();
        rotationY = 0f;
    }

    private GameObject ChooseStraightPrefab()
    {
        // Random.value lies in 0–1, so a zebraChance of 0.1 makes roughly one in ten straight
        // tiles a zebra crossing.
        if (zebraStraightPrefab != null && Random.value < zebraChance)
            return zebraStraightPrefab;
        return straightPrefab;
    }
}
