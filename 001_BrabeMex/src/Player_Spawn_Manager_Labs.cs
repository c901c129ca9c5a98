using UnityEngine;

/// <summary>
/// The Labs build's entry to spawning the local player; it spawns the player as
/// <see cref="Player_Spawn_Manager"/> does.
/// </summary>
public static class Player_Spawn_Manager_Labs
{
    public static void SpawnPlayer_LABS(float delay) => Player_Spawn_Manager.SpawnPlayer(delay);

    public static void SpawnPlayerFixedTransform_LABS(Transform transform) => Player_Spawn_Manager.SpawnPlayerFixedTransform(transform);
}
