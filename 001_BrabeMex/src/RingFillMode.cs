/// <summary>
/// Two ring fill sources: PoseProgress is 0 and ActivationReadiness is 1.
/// </summary>
public enum RingFillMode
{
    PoseProgress,
    ActivationReadiness,
}
