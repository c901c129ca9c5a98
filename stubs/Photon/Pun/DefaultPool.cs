// Stands in for Photon.Pun.DefaultPool: PhotonNetwork's prefab pool, the prefabs registered by ID (else from Resources), made inactive so IDs are set before they awake.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out var prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null)
                {
                    Debug.LogError("DefaultPool failed to load \"" + prefabId + "\". Make sure it's in a \"Resources\" folder, or register it with RegisterPrefab.");
                    return null;
                }
                ResourceCache[prefabId] = prefab;
            }
            // Made under an inactive holder, so nothing of the copy awakes before it is activated.
            var holder = new GameObject("PhotonPoolHolder");
            holder.SetActive(false);
            GameObject instance = Object.Instantiate(prefab, position, rotation, holder.transform);
            instance.SetActive(false);
            instance.transform.SetParent(null, true);
            Object.DestroyImmediate(holder);
            return instance;
        }

        public void Destroy(GameObject gameObject) { Object.Destroy(gameObject); }
        public void ResetPool() { ResourceCache.Clear(); }
        public Dictionary<string, GameObject> GetResourceCache() { return ResourceCache; }
        public void RegisterPrefab(string prefabID, GameObject prefab) { ResourceCache[prefabID] = prefab; }
    }
}
