using System.Collections.Generic;
using SoulGames.EasyGridBuilderPro;
using UnityEngine;

public class MainRoadManager : MonoBehaviour
{
    public static MainRoadManager Instance;

    [SerializeField] GameObject removalTextInfo;

    private readonly Dictionary<Vector2Int, MainRoadTile> roadTiles = new();

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Subscribe to the static event that fires after each successful build
        BuildableGridObject.OnBuildableGridObjectBuilt += OnBuildableBuilt;
    }

    void OnDestroy()
    {
        BuildableGridObject.OnBuildableGridObjectBuilt -= OnBuildableBuilt;
        if(removalTextInfo)
            removalTextInfo.SetActive(false);
    }

    void OnBuildableBuilt(BuildableGridObject bgo)
    {
        // Make sure this is a main road (it has MainRoadTile in its hierarchy)
        var tile = bgo.GetComponentInChildren<MainRoadTile>();
        if (tile == null) return;

        // Grid origin of this building
        Vector2Int gridPos = bgo.GetGridOrigin();
        RegisterRoad(gridPos, tile);
    }

    void RegisterRoad(Vector2Int gridPos, MainRoadTile tile)
    {
        roadTiles[gridPos] = tile;
        tile.GridPosition = gridPos;

        removalTextInfo.SetActive(true);

        // Update his own shape + that of his neighbors
        UpdateRoadAt(gridPos);
        UpdateRoadAt(gridPos + Vector2Int.up);
        UpdateRoadAt(gridPos + Vector2Int.right);
        UpdateRoadAt(gridPos + Vector2Int.down);
        UpdateRoadAt(gridPos + Vector2Int.left);
    }

    public bool HasRoadAt(Vector2Int pos) => roadTiles.ContainsKey(pos);

    void UpdateRoadAt(Vector2Int pos)
    {
        if (!roadTiles.TryGetValue(pos, out var tile))
            return;

        int mask = 0;

        if (HasRoadAt(pos + Vector2Int.up)) mask |= 1; // N
        if (HasRoadAt(pos + Vector2Int.right)) mask |= 2; // E
        if (HasRoadAt(pos + Vector2Int.down)) mask |= 4; // S
        if (HasRoadAt(pos + Vector2Int.left)) mask |= 8; // W

        tile.SetShape(mask);
    }


    public void RemoveRoadAt(Vector2Int gridPos)
    {
        if (!roadTiles.TryGetValue(gridPos, out var tile)) return;

        Destroy(tile.gameObject);
        roadTiles.Remove(gridPos);

        // Update neighbours so their shape updates too
        UpdateRoadAt(gridPos + Vector2Int.up);
        UpdateRoadAt(gridPos + Vector2Int.right);
        UpdateRoadAt(gridPos + Vector2Int.down);
        UpdateRoadAt(gridPos + Vector2Int.left);
    }

}
