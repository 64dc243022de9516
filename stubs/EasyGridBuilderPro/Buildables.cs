// Stand-in for the EasyGridBuilderPro asset (namespace SoulGames.EasyGridBuilderPro): the buildable types
// (ScriptableObjects) and BuildableGridObject, the component on each building the grid placed.
// Plain: types hold what the game reads; a placed building knows its grid, origin cell, type and direction.
using System;
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableGridObjectTypeSO : ScriptableObject
    {
        public string objectName;
        public bool enableBuildCondition;
        /// <summary>The building's prefab(s); the grid places objectPrefab[0].</summary>
        public Transform[] objectPrefab;
        public Canvas objectGridCanvas;

        /// <summary>
        /// The footprint in cells: the horizontal (x, z) extent of the first prefab's renderers divided by the cell size,
        /// rounded up, at least 1 x 1 (1 x 1 for a prefab without renderers).
        /// </summary>
        public Vector2Int CalculatePlacedObjectSize(float cellSize)
        {
            Transform prefab = objectPrefab != null && objectPrefab.Length > 0 ? objectPrefab[0] : null;
            if (prefab == null || cellSize <= 0) return Vector2Int.one;
            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0) return Vector2Int.one;
            Bounds b = renderers[0].bounds;
            foreach (Renderer r in renderers) b.Encapsulate(r.bounds);
            int Cells(float extent) => Math.Max(1, Mathf.CeilToInt(extent / cellSize - 0.001f));
            return new Vector2Int(Cells(b.size.x), Cells(b.size.z));
        }
    }

    public class BuildableFreeObjectTypeSO : ScriptableObject
    {
        public bool enableBuildCondition;
    }

    public class BuildableGridObject : MonoBehaviour
    {
        /// <summary>Raised after the grid placed a building (by a build or a grid load), its origin already set.</summary>
        public static event Action<BuildableGridObject> OnBuildableGridObjectBuilt;

        [SerializeField] EasyGridBuilderPro ownGridSystem;
        [SerializeField] BuildableGridObjectTypeSO buildableGridObjectTypeSO;
        [SerializeField] Vector2Int gridOrigin;
        [SerializeField] GridDirection direction;

        public Vector2Int GetGridOrigin() => gridOrigin;
        public EasyGridBuilderPro GetOwnGridSystem() => ownGridSystem;
        public BuildableGridObjectTypeSO GetBuildableGridObjectTypeSO() => buildableGridObjectTypeSO;
        public GridDirection GetDirection() => direction;

        internal void Setup(EasyGridBuilderPro grid, BuildableGridObjectTypeSO type, Vector2Int origin, GridDirection dir)
        {
            ownGridSystem = grid;
            buildableGridObjectTypeSO = type;
            gridOrigin = origin;
            direction = dir;
        }

        internal static void RaiseBuilt(BuildableGridObject built) => OnBuildableGridObjectBuilt?.Invoke(built);
    }
}
