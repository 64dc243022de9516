// Stand-in for the EasyGridBuilderPro asset (namespace SoulGames.EasyGridBuilderPro): the scene managers around the
// grids: MultiGridManager (the active grid), MultiGridUIManager (build/select buttons), MultiGridInputManager and
// MultiGridBuildConditionManager (the build-condition events the game answers). Plain: they hold state and raise
// events as the asset does; no input is read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class MultiGridManager : MonoBehaviour
    {
        public static MultiGridManager Instance { get; private set; }
        /// <summary>The grid the player works on: the first grid seen, then the grid last built on; the host may set it.</summary>
        public EasyGridBuilderPro activeGridSystem;

        void Awake()
        {
            Instance = this;
            if (activeGridSystem == null) activeGridSystem = FindObjectOfType<EasyGridBuilderPro>();
        }
        void OnDestroy() { if (Instance == this) Instance = null; }

        internal void Adopt(EasyGridBuilderPro grid) { if (activeGridSystem == null) activeGridSystem = grid; }
    }

    /// <summary>The build and select buttons of the grid UI: they switch every grid in the scene to that mode.</summary>
    public class MultiGridUIManager : MonoBehaviour
    {
        /// <summary>Host side: the mode the buttons last set (None before any click).</summary>
        public GridMode Mode { get; private set; } = GridMode.None;

        public void BuildButton() => SetMode(GridMode.BuildMode);
        public void SelectionButton() => SetMode(GridMode.SelectMode);

        void SetMode(GridMode mode)
        {
            Mode = mode;
            foreach (EasyGridBuilderPro grid in FindObjectsOfType<EasyGridBuilderPro>(true)) grid.SetActiveGridMode(mode);
        }
    }

    /// <summary>Reads the player's grid input in the asset; here input comes through EasyGridBuilderPro.Build.</summary>
    public class MultiGridInputManager : MonoBehaviour { }

    /// <summary>
    /// Build conditions: before building a type with enableBuildCondition the grid raises the Check event and builds
    /// only if a listener set the response to true (it is reset to false first); after the build it raises Complete.
    /// The lists name the types that have build conditions (the host fills them as the scene's manager would; they
    /// are static and outlive a Host.Reset).
    /// </summary>
    public class MultiGridBuildConditionManager : MonoBehaviour
    {
        public static event Action<BuildableGridObjectTypeSO> OnBuildConditionCheckBuildableGridObject;
        public static event Action<BuildableGridObjectTypeSO> OnBuildConditionCompleteBuildableGridObject;
        public static event Action<BuildableFreeObjectTypeSO> OnBuildConditionCheckBuildableFreeObject;
        public static event Action<BuildableFreeObjectTypeSO> OnBuildConditionCompleteBuildableFreeObject;

        public static List<BuildableGridObjectTypeSO> BuildableGridObjectTypeSOList = new List<BuildableGridObjectTypeSO>();
        public static List<BuildableFreeObjectTypeSO> BuildableFreeObjectTypeSOList = new List<BuildableFreeObjectTypeSO>();

        public static bool BuidConditionResponseBuildableGridObject;
        public static bool BuidConditionResponseBuildableFreeObject;

        internal static bool RaiseCheck(BuildableGridObjectTypeSO type)
        {
            BuidConditionResponseBuildableGridObject = false;
            OnBuildConditionCheckBuildableGridObject?.Invoke(type);
            return BuidConditionResponseBuildableGridObject;
        }
        internal static void RaiseComplete(BuildableGridObjectTypeSO type) => OnBuildConditionCompleteBuildableGridObject?.Invoke(type);
    }
}
