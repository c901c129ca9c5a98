/*
 * Shifts emission between two particle systems: raising energy adds 0.5 to the first system's
 * constant rate and removes 0.1 from the second's, and lowering energy does the reverse. The
 * emission modules are cached in Start and both methods act through them.
 */
using UnityEngine;

public class QuantumTunnelingEnergyManager : MonoBehaviour
{
    [SerializeField] private ParticleSystem particleSystem1;
    [SerializeField] private ParticleSystem particleSystem2;
    private float maxRate = 3f;
    /// <summary>
    /// Never assigned, so the lower limit is 0.
    /// </summary>
    private float minRate;
    private ParticleSystem.EmissionModule emission1;
    private ParticleSystem.EmissionModule emission2;
    
    

    void Start()
    {
        if (particleSystem1 != null && particleSystem2 != null)
        {
            emission1 = particleSystem1.emission;
            emission2 = particleSystem2.emission;
        }
        else
        {
            Debug.LogError("Particle systems are not assigned in the inspector.");
        }
    }
    
    //Increase particle energy (when tunnel goes down)
    public void IncreaseParticleEnergy()
    {
        Debug.Log("Increase Particle Energy");

        // Each limit is tested before the step, so a rate can pass it: 2.8 is below 3 and becomes
        // 3.3. The rate is also replaced by a constant curve.
        if (emission1.rateOverTime.constant < maxRate)
        {
            emission1.rateOverTime = new ParticleSystem.MinMaxCurve(emission1.rateOverTime.constant + 0.5f);
        }
        if (emission2.rateOverTime.constant > minRate)
        {
            emission2.rateOverTime = new ParticleSystem.MinMaxCurve(emission2.rateOverTime.constant - 0.1f);
        }
    }
    
    //Decrease particle energy (when tunnel up)
    public void DecreaseParticleEnergy()
    {
        Debug.Log("Decrease Particle Energy");

        if (emission1.rateOverTime.constant > minRate)
        {
            emission1.rateOverTime = new ParticleSystem.MinMaxCurve(emission1.rateOverTime.constant - 0.5f);
        }
        if (emission2.rateOverTime.constant < maxRate)
        {
            emission2.rateOverTime = new ParticleSystem.MinMaxCurve(emission2.rateOverTime.constant + 0.1f);
        }
    }
}
