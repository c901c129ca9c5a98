/*
 * Plays or stops, on demand, each listed reveal particle system that exists and is active in the
 * hierarchy; inactive or missing entries are left alone.
 */
using UnityEngine;

public class CameraRevealParticleManager : MonoBehaviour
{
    public ParticleSystem[] UIRevealParticlesInScene;
    public int cachedHeadCameraCullingMask { get; set; }

    private void Awake()
    {
    }

    public void PlayActiveRevealParticles()
    {
        foreach (ParticleSystem particle in UIRevealParticlesInScene)
        {
            // Unity's bool check skips null or destroyed entries, so empty array slots do not
            // throw.
            if (particle && particle.gameObject.activeInHierarchy)
            {
                particle.Play();
            }
        }
    }

    public void StopActiveRevealParticles()
    {
        foreach (ParticleSystem particle in UIRevealParticlesInScene)
        {
            if (particle && particle.gameObject.activeInHierarchy)
            {
                particle.Stop();
            }
        }
    }
}
