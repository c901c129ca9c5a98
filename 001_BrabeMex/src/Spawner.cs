/*
 * Registers a prefab with Photon under the key test and, on demand, spawns it over the network at
 * this object's position.
 */
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject prefab;

    private void Start()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("test", prefab);
    }

    [Button]
    private void Spawn()
    {
        // Works only in play mode, after Start has registered the key.
        if (!Application.isPlaying) return;
        
        PhotonNetwork.Instantiate("test", transform.position, Quaternion.identity);
    }
}
