/*
 * Exposes the most recently awakened particle emitter through a static instance; Steal moves it to
 * a given transform and turns it to face the opposite way.
 */
using UnityEngine;

public class DrillZoneParticle : MonoBehaviour
{
    public static DrillZoneParticle instance;

    public ParticleSystem ps;

    private void Awake()
    {
        instance = this;
        ps = GetComponent<ParticleSystem>();
    }

    public void Steal(Transform taker)
    {
        transform.position = taker.position;
        transform.forward = -taker.forward;
    }
}
