/// <summary>
/// Two hand roles: TeleportHand is 0 and NonTeleportHand is 1.
/// </summary>
public enum HandTrackingRole
{
    TeleportHand,
    NonTeleportHand
}
