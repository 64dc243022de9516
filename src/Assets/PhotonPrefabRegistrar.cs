/*
 * Registers prefabs with Photon's DefaultPool so that network spawning can find them by name.
 * Awake keeps the first instance alive across scene loads and destroys any later one once
 * registration has finished. Start, which runs after Awake, adds each type asset's objectPrefab
 * transforms and grid canvas to the pool's resource cache, then the extra prefabs, all keyed by
 * GameObject name. A static flag, shared by every instance, records that this has run.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using SoulGames.EasyGridBuilderPro;
using UnityEngine;

public class PhotonPrefabRegistrar : MonoBehaviour
{
    [Tooltip("Drag all BuildableGridObjectTypeSO assets here.")]
    public BuildableGridObjectTypeSO[] allTypes;

    [Tooltip("Optional extra prefabs (e.g., canvases) to make Photon-spawnable.")]
    public GameObject[] extraPrefabs;

    /// <summary>
    /// Static, so it outlives destroyed instances and scene changes; it is only set at the end of
    /// Start, so two instances that both wake in the same scene both survive Awake.
    /// </summary>
    static bool _registeredOnce;

    void Awake()
    {
        // Avoid double registration if this script sits on a persistent object
        if (_registeredOnce)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Catches a second instance that passed Awake before the first one finished Start.
        if (_registeredOnce) return;

        // Ensure DefaultPool is set
        var pool = PhotonNetwork.PrefabPool as DefaultPool;
        // A custom pool installed elsewhere is not a DefaultPool, so the cast yields null and a
        // new DefaultPool replaces it.
        if (pool == null)
        {
            pool = new DefaultPool();
            PhotonNetwork.PrefabPool = pool; // assign once
        }

        // Prepare a live lookup for duplicates
        var added = new HashSet<string>(pool.ResourceCache.Keys);

        // Local helper to add with warnings (no exceptions)
        void TryAdd(string key, GameObject go, string context)
        {
            // The implicit bool check also treats destroyed Unity objects as missing, not only
            // null references.
            if (!go) return;

            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarning($"[PhotonPrefabRegistrar] Empty key from {context}. Skipping.");
                return;
            }

            // The first registration of a key wins, including keys already in the cache. For
            // example, two type assets whose prefabs are both named "Wall" add only the first, and
            // the second logs a warning.
            if (added.Contains(key))
            {
                Debug.LogWarning($"[PhotonPrefabRegistrar] Duplicate prefab name '{key}' detected from {context}. Skipping this one.");
                return;
            }

            pool.ResourceCache.Add(key, go);
            added.Add(key);
        }

        // Add from SOs
        if (allTypes != null)
        {
            for (int i = 0; i < allTypes.Length; i++)
            {
                var so = allTypes[i];
                if (!so) continue;

                // objectPrefab is a Transform[]
                if (so.objectPrefab != null)
                {
                    for (int j = 0; j < so.objectPrefab.Length; j++)
                    {
                        var t = so.objectPrefab[j];
                        if (!t) continue;

                        // objectPrefab holds Transforms, so the owning GameObject is registered
                        // and its name becomes the spawn key.
                        var go = t.gameObject;
                        TryAdd(go.name, go, $"SO:{so.name}/objectPrefab:{go.name}");
                    }
                }

                // Some SOs also own grid canvases (prefab reference)
                if (so.objectGridCanvas)
                {
                    var go = so.objectGridCanvas.gameObject;
                    TryAdd(go.name, go, $"SO:{so.name}/objectGridCanvas:{go.name}");
                }
            }
        }

        // Add the extras (e.g., a GridCanvas prefab)
        if (extraPrefabs != null)
        {
            for (int i = 0; i < extraPrefabs.Length; i++)
            {
                var go = extraPrefabs[i];
                if (!go) continue;
                TryAdd(go.name, go, $"extra:{go.name}");
            }
        }

        // Only set after every list has been processed; a second instance that reaches Start
        // earlier would also register.
        _registeredOnce = true;
    }
}
