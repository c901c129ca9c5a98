/// <summary>
/// Five Feynman piece kinds numbered 0 to 4, with ParticleLetters first.
/// </summary>
public enum FeynmanPieceTypes
{
    ParticleLetters,
    TimeArrow,
    SmallArrows,
    PhotonSquiggle,
    GluonSpiral
}
