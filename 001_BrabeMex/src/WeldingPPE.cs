/*
 * Shows a particle cue while the place point is enabled and empty, and hides it once something is
 * placed or the point is disabled; ForceConnect places this object's own Grabbable there.
 */
using Autohand;
using UnityEngine;

public class WeldingPPE : MonoBehaviour
{
    [SerializeField] private PlacePoint point;
    [SerializeField] private ParticleSystem particle;

    void Update()
    {
        if (particle.isStopped && point.enabled && !point.placedObject)
        {
            particle.Play();
        }
        if (particle.isPlaying && (!point.enabled || point.placedObject))
        {
            particle.Stop();
        }
    }

    public void ForceConnect()
    {
        if(TryGetComponent(out Grabbable grabbable))
        {
            point.enabled = true;
            point.Place(grabbable);
        }
    }
}
