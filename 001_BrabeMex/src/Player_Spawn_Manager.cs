using System.Collections;
using Autohand;
using BrabeMex;
using UnityEngine;

/// <summary>
/// Spawns the local player: puts the player on the scene's spawn point (its VXRLPlayerSpawnPoint)
/// after a delay, or on a given transform at once, facing the way it faces.
/// </summary>
public static class Player_Spawn_Manager
{
    public static void SpawnPlayer(float delay)
    {
        var player = AutoHandPlayer.Instance;
        if (player == null) return;
        player.StartCoroutine(SpawnAfter(delay));
    }

    public static void SpawnPlayerFixedTransform(Transform transform)
    {
        XR_Manual_Teleport.ManualTeleportPlayerWithRotation(transform);
    }

    static IEnumerator SpawnAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        var spawnPoint = Object.FindObjectOfType<VXRLPlayerSpawnPoint>();
        if (spawnPoint != null) SpawnPlayerFixedTransform(spawnPoint.transform);
    }
}
