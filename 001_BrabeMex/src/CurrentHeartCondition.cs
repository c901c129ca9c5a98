/// <summary>
/// Nine heart rhythm states numbered 0 to 8, starting with NormalSinusRhythem.
/// </summary>
public enum CurrentHeartCondition
{
    NormalSinusRhythem,
    Bradycardia,
    VentricularFibrillation,
    VentricularTachycardia,
    AtrialFribrillation,
    AtrialFlutter,
    SupraventricularTachycardia,
    TorsadesDePointes,
    Asystole
}
