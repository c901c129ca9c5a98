/*
 * Inspector button that spawns a configured prefab through UserObjectSpawner at a spawn point,
 * which falls back to this object's own transform when none is assigned.
 */
using NaughtyAttributes;
using UnityEngine;

public class AlgebraScaleObjectSpawner : MonoBehaviour
{
    [SerializeField] private GameObject objectToSpawn;
    [SerializeField] private Transform spawnPoint;
    
    private void Awake()
    {
        if(spawnPoint == null) spawnPoint = transform;
    }

    [Button()]
    private void Spawn()
    {
        UserObjectSpawner.Instance.Spawn(objectToSpawn, spawnPoint, false, 0, false, 0);
    }
}
