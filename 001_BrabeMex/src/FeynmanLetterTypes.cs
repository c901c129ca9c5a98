/// <summary>
/// Eight letter kinds with None at 0, followed by particles and Time.
/// </summary>
public enum FeynmanLetterTypes
{
    None,
    Antiquark,
    Electron,
    Gluon,
    Photon,
    Positron,
    Quark,
    Time,
}
