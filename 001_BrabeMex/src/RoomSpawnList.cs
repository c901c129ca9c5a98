/*
 * Builds a shared name-to-Spawnable lookup from inspector entries and registers each prefab with
 * the Photon prefab pool under "folder/name".
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class RoomSpawnList : MonoBehaviour
{
    /// <summary>
    /// This is static, so every scene object reads the one dictionary filled by the most recent
    /// Awake.
    /// </summary>
    public static readonly Dictionary<string, Spawnable> list = new();
    [SerializeField] Spawnable[] spawnables;

    private void Awake()
    {
        // Clearing first makes each Awake replace the lookup instead of merging into it.
        list.Clear();
        foreach (var toSpawn in spawnables)
        {
            if (toSpawn == null || toSpawn.toCreate == null)
            {
                continue;
            }

            PhotonNetwork.PrefabPool.RegisterPrefab($"{toSpawn.folder}/{toSpawn.toCreate.name}", toSpawn.toCreate);
            // Keyed by prefab name; a later entry with the same name overwrites an earlier one.
            list[toSpawn.toCreate.name] = toSpawn;
        }
    }
}
