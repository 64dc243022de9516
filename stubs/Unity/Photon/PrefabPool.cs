// Stand-in for Photon PUN 2's prefab pool (Photon.Pun IPunPrefabPool, DefaultPool): how PhotonNetwork.Instantiate
// turns a prefab name into a GameObject and how PhotonNetwork.Destroy gets rid of one.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Instantiate may return the copy inactive; PhotonNetwork sets up its PhotonViews and then activates it.</summary>
    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    /// <summary>Looks a name up in ResourceCache first, then loads it with Resources.Load (and keeps it in the cache).</summary>
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        /// <summary>
        /// A copy of the prefab at the position, or null (with an error) when neither the cache nor Resources has it.
        /// A prefab asset (not in the scene) is copied inactive, so the copy wakes only when PhotonNetwork activates it,
        /// after its PhotonViews got their InstantiationData; a live scene object used as the prefab is copied as it is.
        /// </summary>
        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out GameObject prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null)
                {
                    Debug.LogError($"DefaultPool failed to load \"{prefabId}\": it is neither in ResourceCache nor in a Resources folder.");
                    return null;
                }
                ResourceCache[prefabId] = prefab;
            }
            // Switching an object that is not alive in the scene off and on again wakes nothing.
            bool asset = prefab.activeSelf && !prefab.activeInHierarchy;
            if (asset) prefab.SetActive(false);
            try { return Object.Instantiate(prefab, position, rotation); }
            finally { if (asset) prefab.SetActive(true); }
        }

        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }
}
