/// <summary>
/// Six hand poses numbered 0 to 5, where NULL is a real member with value 5.
/// </summary>
public enum HandPose
{
    OPEN,
    POINT,
    PINCH,
    FIST,
    HOLDING,
    NULL
}
