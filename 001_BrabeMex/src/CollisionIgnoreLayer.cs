/*
 * Turns off collisions between two physics layers while enabled and puts back the earlier setting
 * when disabled.
 */
using UnityEngine;
using NaughtyAttributes;

public class CollisionIgnoreLayer : MonoBehaviour
{
    [Layer][SerializeField] private int layerA;
    [Layer][SerializeField] private int layerB;

    private bool oldCollision;

    private void OnEnable()
    {
        // Saved first so that OnDisable restores the earlier setting instead of forcing collisions
        // back on.
        oldCollision = Physics.GetIgnoreLayerCollision(layerA, layerB);
        Physics.IgnoreLayerCollision(layerA, layerB, true);
    }

    private void OnDisable()
    {
        Physics.IgnoreLayerCollision(layerA, layerB, oldCollision);
    }
}
