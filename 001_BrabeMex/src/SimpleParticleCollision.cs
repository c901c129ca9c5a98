/*
 * For each particle collision on this object, it looks up the colliding particle system and reads
 * its collision events for this object into a list that is reused between calls. It then logs each
 * contact point and spawns hitEffectPrefab there.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleParticleCollision : MonoBehaviour
{
    public GameObject hitEffectPrefab;

    void OnParticleCollision(GameObject other)
    {
        ParticleSystem ps = other.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            int numCollisionEvents = ps.GetCollisionEvents(gameObject, collisionEvents);

            for (int i = 0; i < numCollisionEvents; i++)
            {
                Vector3 worldPos = collisionEvents[i].intersection;
                Debug.Log("Particle collided at position: " + worldPos);
                Instantiate(hitEffectPrefab, worldPos, Quaternion.identity);
            }
        }
    }

    List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
}
