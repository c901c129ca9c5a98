/*
 * Every frame, sets the star emission rate from the loading slider as bar.value * mult +
 * baseParticles, so with the default values a slider at 0.5 gives 15 particles per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingVoidParticleSync : MonoBehaviour
{
    [SerializeField] private float mult = 10f;
    [SerializeField] private float baseParticles = 10f;

    [SerializeField] private ParticleSystem stars;
    [SerializeField] private Slider bar;

    private ParticleSystem.EmissionModule _starsEmission; 

    void Start()
    {
        _starsEmission = stars.emission;
    }

    void Update()
    {
        _starsEmission.rateOverTime = bar.value * mult + baseParticles;

    }
}
