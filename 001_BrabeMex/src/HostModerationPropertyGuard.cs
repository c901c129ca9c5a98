/// <summary>
/// The room properties that only the host (or a co-host) may write: the room-wide permissions and
/// moderation the host's commands set, and where the room is (its module and scene).
/// </summary>
public static class HostModerationPropertyGuard
{
    public static bool IsHostAuthoredRoomKey(string key)
    {
        switch (key)
        {
            case RoomAndPlayerProperty.Can3DPen:
            case RoomAndPlayerProperty.CanSpawnableSpawn:
            case RoomAndPlayerProperty.CanSpawnableUse:
            case RoomAndPlayerProperty.CanUnmute:
            case RoomAndPlayerProperty.Is3DVoice:
            case RoomAndPlayerProperty.IsMovementFrozen:
            case RoomProperty.MuteNewUsers:
            case RoomProperty.ExiledActors:
            case RoomProperty.ModuleID:
            case RoomProperty.SceneIndex:
                return true;
            default:
                return false;
        }
    }
}
