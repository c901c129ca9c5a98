/// <summary>
/// Five particle families numbered 0 to 4, with Quarks first.
/// </summary>
public enum ParticleFamily 
{
    Quarks,
    Leptons,
    Gauge_Bosons,
    Scalar_Bosons,
    Baryon
}
