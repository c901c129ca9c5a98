/*
 * Scales the XR line visual's reticle with its distance from this object, from smallest at zero
 * distance to biggest at the full line length.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals;
using NaughtyAttributes;

public class RaycastReticleDistance : MonoBehaviour
{
    [SerializeField]
    private XRInteractorLineVisual interactor;

    [ReadOnly]
    private float distance;

    [SerializeField]
    private Vector3 smallest = new Vector3(0.2f, 0.2f, 0.2f);

    [SerializeField]
    private Vector3 biggest = new Vector3(1.5f, 1.5f, 1.5f);

    private void Update()
    {
        // Distance is clamped to [0, lineLength] and divided by it: lineLength 10 and distance 5
        // give t 0.5, a uniform scale of 0.85.
        if (interactor && interactor.reticle && interactor.reticle.activeSelf)
        {
            // gets the distance from the raycast to the reticle
            distance = Mathf.Clamp(Vector3.Distance(this.transform.position, interactor.reticle.transform.position), 0, interactor.lineLength);

            // resizes it
            interactor.reticle.transform.localScale = Vector3.Lerp(smallest, biggest, distance / interactor.lineLength);
        }
    }
}
