/// <summary>
/// Two pin kinds: VCC is 0 and GND is 1.
/// </summary>
public enum PinType
{
    VCC,
    GND
}
