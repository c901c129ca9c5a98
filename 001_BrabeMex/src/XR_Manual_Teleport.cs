using Autohand;
using UnityEngine;

/// <summary>
/// Moves the local player to a point at once, so jumps never overlap: the last point asked for is
/// where the player stands.
/// </summary>
public static class XR_Manual_Teleport
{
    /// <summary>Puts the player on the point, keeping the way the player faces.</summary>
    public static void ManualTeleportPlayer(Transform point)
    {
        var player = AutoHandPlayer.Instance;
        if (player == null || point == null) return;
        player.SetPosition(point.position);
    }

    /// <summary>Puts the player on the point, facing the point's heading (its turn about the vertical).</summary>
    public static void ManualTeleportPlayerWithRotation(Transform point)
    {
        var player = AutoHandPlayer.Instance;
        if (player == null || point == null) return;
        player.SetPosition(point.position);
        player.SetRotation(Quaternion.Euler(0f, point.eulerAngles.y, 0f));
    }
}
