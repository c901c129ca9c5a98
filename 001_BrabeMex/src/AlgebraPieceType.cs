/// <summary>
/// Six algebra piece kinds numbered 0 to 5, with Negative last at 5.
/// </summary>
public enum AlgebraPieceType 
{
    Bolt,
    Gear,
    Hammer,
    Microcontroller,
    AntiGravModule,
    Negative
}
