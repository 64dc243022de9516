// Stand-in for the EasyGridBuilderPro asset as modified for this game (namespace SoulGames.EasyGridBuilderPro): the grid.
// In Unity the modified asset compiles with the game, so this file is compiled into the game assembly and names the
// game's ObjectStats. Plain: it keeps the grid's buildable types, its mode and the buildings placed on it; it draws
// no grid and reads no mouse. Cells: cell (x, y) lies at transform.position + (x * cellSize, 0, y * cellSize);
// a building stands with its origin cell's corner there, turned about Y by its direction (Down 0, Left 90, Up 180,
// Right 270 degrees).
// Host side (nothing in src/ calls it): Build(type, origin, direction) is a player's click on a cell in build mode.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public enum GridMode { None, BuildMode, SelectMode }
    public enum GridDirection { Down, Left, Up, Right }

    public class EasyGridBuilderPro : MonoBehaviour
    {
        public float cellSize = 1f;
        /// <summary>The types a player can build now (the game's unlocks rewrite this list).</summary>
        public List<BuildableGridObjectTypeSO> buildableGridObjectTypeSOList = new List<BuildableGridObjectTypeSO>();

        GridMode gridMode = GridMode.None;
        // every type the grid was set up with or has held since, so a load finds types the unlocks removed
        readonly List<BuildableGridObjectTypeSO> knownTypes = new List<BuildableGridObjectTypeSO>();
        readonly List<BuildableGridObject> placed = new List<BuildableGridObject>();

        void Awake() { RememberTypes(); MultiGridManager.Instance?.Adopt(this); }
        void Start() { RememberTypes(); MultiGridManager.Instance?.Adopt(this); }

        public float GetGridCellSize() => cellSize;
        public GridMode GetActiveGridMode() => gridMode;
        public void SetActiveGridMode(GridMode mode) => gridMode = mode;

        public List<BuildableGridObjectTypeSO> GetBuildableGridObjectTypeSOList() { RememberTypes(); return buildableGridObjectTypeSOList; }
        public void RemoveBuildableGridObjectTypeSO(BuildableGridObjectTypeSO type) { RememberTypes(); buildableGridObjectTypeSOList.Remove(type); }
        /// <summary>Adds the type once; the flag is accepted as the game passes it and changes nothing here.</summary>
        public void AddBuildableGridObjectTypeSO(BuildableGridObjectTypeSO type, bool flag)
        {
            RememberTypes();
            if (type == null) return;
            Remember(type);
            if (!buildableGridObjectTypeSOList.Contains(type)) buildableGridObjectTypeSOList.Add(type);
        }

        /// <summary>
        /// Host side: a player's click on a cell in build mode with the given type picked. Refused (null) when the type
        /// is not in buildableGridObjectTypeSOList, has no prefab, or a cell of its footprint is taken. With
        /// enableBuildCondition the build-condition Check event is raised first (the response is reset to false before)
        /// and only a true response builds. Then objectPrefab[0] is instantiated on the cell, its BuildableGridObject
        /// (found or added on the copy's root) gets origin, grid, type and direction,
        /// BuildableGridObject.OnBuildableGridObjectBuilt is raised and, with enableBuildCondition, the Complete event.
        /// The grid's mode is not checked: put it in build mode first if the test is about modes.
        /// </summary>
        public BuildableGridObject Build(BuildableGridObjectTypeSO type, Vector2Int origin, GridDirection direction = GridDirection.Down)
        {
            RememberTypes();
            if (type == null || !buildableGridObjectTypeSOList.Contains(type) || Prefab(type) == null) return null;
            if (!IsFree(type, origin, direction)) return null;
            if (type.enableBuildCondition && !MultiGridBuildConditionManager.RaiseCheck(type)) return null;
            BuildableGridObject built = Place(type, origin, direction, 0);
            if (MultiGridManager.Instance != null) MultiGridManager.Instance.activeGridSystem = this;
            BuildableGridObject.RaiseBuilt(built);
            if (type.enableBuildCondition) MultiGridBuildConditionManager.RaiseComplete(type);
            return built;
        }

        /// <summary>Host side: the buildings standing on this grid, in the order they were placed.</summary>
        public IReadOnlyList<BuildableGridObject> PlacedObjects => placed.Where(b => b != null).ToList();

        /// <summary>
        /// The grid as JSON, one entry per standing building:
        /// {"placedObjects":[{"objectName":"Tussenwoning","origin":{"x":2,"y":3},"direction":"Down","id":5}]}
        /// (id: the building's ObjectStats.ID, 0 without ObjectStats).
        /// </summary>
        public string TriggerGridSave_esilience()
        {
            var data = new GridSaveData();
            foreach (BuildableGridObject b in placed)
            {
                if (b == null) continue;
                ObjectStats stats = b.GetComponentInChildren<ObjectStats>(true);
                data.placedObjects.Add(new GridSaveEntry
                {
                    objectName = b.GetBuildableGridObjectTypeSO()?.objectName,
                    origin = b.GetGridOrigin(),
                    direction = b.GetDirection().ToString(),
                    id = stats != null ? stats.ID : 0,
                });
            }
            return JsonUtility.ToJson(data);
        }

        /// <summary>
        /// Drops the grid's buildings (Destroy, effective at the frame's end) and rebuilds the saved ones: each type found
        /// by objectName among all types the grid has known (then MultiGridBuildConditionManager's list), its prefab
        /// instantiated on the cell, ObjectStats.ID set before Start, OnBuildableGridObjectBuilt raised.
        /// No build-condition events. Entries of an unknown type are skipped with a warning.
        /// </summary>
        public void TriggerGridLoad(string json)
        {
            RememberTypes();
            foreach (BuildableGridObject b in placed)
                if (b != null) Destroy(b.gameObject);
            placed.Clear();
            if (string.IsNullOrEmpty(json)) return;
            GridSaveData data = JsonUtility.FromJson<GridSaveData>(json);
            if (data?.placedObjects == null) return;
            foreach (GridSaveEntry e in data.placedObjects)
            {
                BuildableGridObjectTypeSO type = knownTypes.FirstOrDefault(t => t != null && t.objectName == e.objectName)
                    ?? MultiGridBuildConditionManager.BuildableGridObjectTypeSOList.FirstOrDefault(t => t != null && t.objectName == e.objectName);
                if (type == null || Prefab(type) == null)
                {
                    Debug.LogWarning($"[EasyGridBuilderPro] Grid load: no buildable type named '{e.objectName}'.");
                    continue;
                }
                Enum.TryParse(e.direction, out GridDirection direction);
                BuildableGridObject.RaiseBuilt(Place(type, e.origin, direction, e.id));
            }
        }

        public Vector3 GetCellWorldPosition(Vector2Int cell) => transform.position + new Vector3(cell.x * cellSize, 0, cell.y * cellSize);

        BuildableGridObject Place(BuildableGridObjectTypeSO type, Vector2Int origin, GridDirection direction, int id)
        {
            Remember(type);
            Transform copy = Instantiate(Prefab(type), GetCellWorldPosition(origin), Quaternion.Euler(0, (int)direction * 90f, 0));
            if (id != 0)
            {
                ObjectStats stats = copy.GetComponentInChildren<ObjectStats>(true);
                if (stats != null) stats.ID = id;   // before its Start, which runs on the next frame
            }
            BuildableGridObject built = copy.GetComponent<BuildableGridObject>();
            if (built == null) built = copy.gameObject.AddComponent<BuildableGridObject>();
            built.Setup(this, type, origin, direction);
            placed.Add(built);
            return built;
        }

        static Transform Prefab(BuildableGridObjectTypeSO type) => type.objectPrefab != null && type.objectPrefab.Length > 0 && type.objectPrefab[0] != null ? type.objectPrefab[0] : null;

        IEnumerable<Vector2Int> Footprint(BuildableGridObjectTypeSO type, Vector2Int origin, GridDirection direction)
        {
            Vector2Int size = type.CalculatePlacedObjectSize(cellSize);
            if (direction == GridDirection.Left || direction == GridDirection.Right) size = new Vector2Int(size.y, size.x);
            for (int x = 0; x < size.x; x++)
                for (int y = 0; y < size.y; y++)
                    yield return new Vector2Int(origin.x + x, origin.y + y);
        }

        bool IsFree(BuildableGridObjectTypeSO type, Vector2Int origin, GridDirection direction)
        {
            var taken = new HashSet<Vector2Int>(placed.Where(b => b != null)
                .SelectMany(b => Footprint(b.GetBuildableGridObjectTypeSO(), b.GetGridOrigin(), b.GetDirection())));
            return !Footprint(type, origin, direction).Any(taken.Contains);
        }

        void RememberTypes() { foreach (var t in buildableGridObjectTypeSOList ?? new List<BuildableGridObjectTypeSO>()) Remember(t); }
        void Remember(BuildableGridObjectTypeSO type) { if (type != null && !knownTypes.Contains(type)) knownTypes.Add(type); }
    }

    [Serializable]
    public class GridSaveData { public List<GridSaveEntry> placedObjects = new List<GridSaveEntry>(); }

    [Serializable]
    public class GridSaveEntry
    {
        public string objectName;
        public Vector2Int origin;
        public string direction;
        public int id;
    }
}
