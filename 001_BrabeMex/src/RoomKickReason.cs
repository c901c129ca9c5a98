/// <summary>
/// Three reasons for a room kick, with HostMenu as the zero value.
/// </summary>
public enum RoomKickReason
{
    HostMenu,
    VideoSurveillance,
    OwnershipBurst
}
