/// <summary>
/// Five input device kinds, with HMD as the zero value.
/// </summary>
public enum VRInputDeviceType
{
    HMD,
    Left,
    Right,
    Controller,
    Other
}
