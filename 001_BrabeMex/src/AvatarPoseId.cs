/// <summary>
/// Four avatar pose ids numbered 0 to 3, with Default at 0.
/// </summary>
public enum AvatarPoseId
{
    Default,
    Generic,
    PingPongBall,
    Controller
}
