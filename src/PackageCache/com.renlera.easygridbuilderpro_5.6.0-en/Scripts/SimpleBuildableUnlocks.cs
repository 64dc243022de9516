/*
 * Gathers every EasyGridBuilderPro grid it can reach and rebuilds each grid's buildable list from
 * the entries the game flow reports as unlocked. Grids come from a scene search and from fields
 * that reflection reads on the UI and input managers, and a set removes duplicates. Each grid's
 * existing buildables are removed through reflected methods, then allowed entries are added in
 * list order. The selection state is cleared last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using SoulGames.EasyGridBuilderPro;

public class SimpleBuildableUnlocks : MonoBehaviour
{
    [Header("Refs")]
    public GameFlowManager gameFlow;

    // Call this AFTER your load step (e.g., your StoryStep JSON load completes)
    public void ApplyEverywhere()
    {
        // A set, so a grid found by several routes is rebuilt only once.
        var grids = new HashSet<EasyGridBuilderPro>();

        // any active grid that has EasyGridBuilderPro
        foreach (var g in GameObject.FindObjectsOfType<EasyGridBuilderPro>(includeInactive: true))
            if (g) grids.Add(g);

        // try to grab the currently selected grid from managers (if exposed)
        var ui = GameObject.FindObjectOfType<MultiGridUIManager>(includeInactive: true);
        if (ui)
        {
            // try common private names via reflection
            var fields = new[] { "easyGridBuilderPro", "activeGridSystem", "currentGrid", "selectedGrid" };
            var t = ui.GetType();

            // list-based manager
            var listField = t.GetField("easyGridBuilderProList", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (listField != null)
            {
                var list = listField.GetValue(ui) as System.Collections.IList;
                if (list != null)
                    foreach (var it in list)
                        if (it is EasyGridBuilderPro g) grids.Add(g);
            }

            // single-current manager
            foreach (var fn in fields)
            {
                var f = t.GetField(fn, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (f != null)
                {
                    if (f.GetValue(ui) is EasyGridBuilderPro g) grids.Add(g);
                }
            }
        }

        // OR: if your InputManager holds current grid list
        var input = GameObject.FindObjectOfType<MultiGridInputManager>(includeInactive: true);
        if (input)
        {
            var listField = typeof(MultiGridInputManager).GetField("easyGridBuilderProList", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (listField != null)
            {
                var list = listField.GetValue(input) as System.Collections.IList;
                if (list != null)
                    foreach (var it in list)
                        if (it is EasyGridBuilderPro g) grids.Add(g);
            }
        }

        // Returning here also skips ClearStaleSelection.
        if (grids.Count == 0)
        {
            Debug.LogWarning("[Unlocks] No grids found anywhere.");
            return;
        }

        Debug.Log("[Unlocks] Applying to grids: " +
                  string.Join(", ", grids.Select(g => $"{g.name}#{g.GetInstanceID()}")));

        foreach (var g in grids)
            ApplyToGrid(g);

        // belt & suspenders to avoid stale selection state across swaps
        EGBPSelectionUtils.ClearStaleSelection();
    }

    [Serializable]
    public class Entry
    {
        public BuildableGridObjectTypeSO so;
        public string key; // if empty, uses so.name
    }

    /// <summary>
    /// Order here sets the order in which buildables are added to each grid.
    /// </summary>
    public List<Entry> entries = new List<Entry>();

    void ApplyToGrid(EasyGridBuilderPro grid)
    {
        if (!grid) return;

        var t = grid.GetType();

        // Get & clear buildable list
        var mGet = t.GetMethod("GetBuildableGridObjectTypeSOList", Type.EmptyTypes);
        // Falls back to the free-object remover; if neither method exists, mRemove is null,
        // removal is skipped and unlocked entries are added to whatever list is already there.
        var mRemove = t.GetMethod("RemoveBuildableGridObjectTypeSO",
                                     new Type[] { typeof(BuildableGridObjectTypeSO) }) ??
                       t.GetMethod("RemoveBuildableFreeObjectTypeSO",
                                   new Type[] { typeof(BuildableGridObjectTypeSO) });

        // ADD only — NEVER call SetCurrentBuildableGridObjectTypeSO here
        var mAdd = t.GetMethod("AddBuildableGridObjectTypeSO",
                               new Type[] { typeof(BuildableGridObjectTypeSO), typeof(bool) });

        // Copied into a new list first, so the removal loop does not enumerate the collection it
        // removes from.
        var list = new List<BuildableGridObjectTypeSO>();
        if (mGet != null)
        {
            if (mGet.Invoke(grid, null) is System.Collections.Generic.IEnumerable<BuildableGridObjectTypeSO> en)
                list = en.ToList();
        }
        foreach (var so in list) mRemove?.Invoke(grid, new object[] { so });

        int added = 0;
        foreach (var e in entries)
        {
            if (!e.so) continue;

            // An entry with an empty key and an asset named Bench is checked as Bench.
            string key = string.IsNullOrEmpty(e.key) ? e.so.name : e.key;
            // With no gameFlow assigned, every entry counts as unlocked.
            bool allowed = gameFlow == null || gameFlow.IsUnlocked(key);

            if (allowed && mAdd != null)
            {
                mAdd.Invoke(grid, new object[] { e.so, true });
                added++;
            }

            // Logs the allowed flag even when mAdd was not found, so the Added count is what shows
            // how many entries were really added.
            Debug.Log($"[Unlocks] {grid.name}: {e.so.name} unlocked={allowed}");
        }

        // *** Important: never touch currentBuildableGridObjectTypeSOList or call SetCurrent... ***

        Debug.Log($"[Unlocks] {grid.name}: Added {added} items.");
    }
}
