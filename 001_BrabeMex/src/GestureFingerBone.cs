/// <summary>
/// Three finger bones, Bone1 to Bone3, numbered 0 to 2.
/// </summary>
public enum GestureFingerBone
{
    Bone1,
    Bone2,
    Bone3,
}
