/*
 * Passes particle hits on a Fire to that fire, after recording it as the extinguisher's current
 * target.
 */
using UnityEngine;

public class ExtinguisherParticles : MonoBehaviour
{
    [SerializeField] private FireExtinguisher extinguisher;

    private void OnParticleCollision(GameObject other)
    {
        Fire fire = other.GetComponent<Fire>();

        if (fire != null)
        {
            extinguisher.currentTargetFire = fire;

            fire.HandleParticleCollision(extinguisher);
        }
    }
}
