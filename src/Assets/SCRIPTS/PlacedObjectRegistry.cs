/*
 * Keeps a scene-wide lookup from integer ID to the ObjectStats component registered under it,
 * reached through the static Instance. Objects add and remove themselves with Register and
 * Unregister. UnregisterID and ClearAll drop entries without needing the component, and TryGet
 * reads them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlacedObjectRegistry : MonoBehaviour
{
    public static PlacedObjectRegistry Instance { get; private set; }

    private readonly Dictionary<int, ObjectStats> byId = new Dictionary<int, ObjectStats>();

    void Awake()
    {
        // A second registry destroys its own GameObject, so Instance keeps pointing at the first
        // one.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning($"[Registry] Duplicate registry, destroying {gameObject.name}");
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void Register(ObjectStats stats)
    {
        // ID 0 is never stored, so TryGet(0) always fails.
        if (stats.ID == 0)
        {
            Debug.LogWarning("[Registry] Not registering ID=0");
            return;
        }
        if (byId.ContainsKey(stats.ID))
        {
            Debug.LogWarning($"[Registry] Overwriting ID={stats.ID} — was '{byId[stats.ID].gameObject.name}' now '{stats.gameObject.name}'");
        }
        byId[stats.ID] = stats;
    }

    public void Unregister(ObjectStats stats)
    {
        // Removes the entry only if this exact component is still the one mapped to the ID, so an
        // object that was overwritten can't evict the object that replaced it.
        if (byId.TryGetValue(stats.ID, out var existing) && existing == stats)
        {
            byId.Remove(stats.ID);
        }
    }

    public void UnregisterID(int id)
    {
        if (byId.ContainsKey(id))
        {
            Debug.Log($"[Registry] Cleaning up stale ID={id}");
            byId.Remove(id);
        }
    }

    public void ClearAll()
    {
        byId.Clear();
    }

    public bool TryGet(int id, out ObjectStats stats)
        => byId.TryGetValue(id, out stats);
}
