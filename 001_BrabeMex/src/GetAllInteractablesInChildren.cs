/*
 * On Awake, fills the PropertyBarrier's Interactables with every GrabbableNetworkController on
 * active objects under its property manager's transform.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(PropertyBarrier))]
public class GetAllInteractablesInChildren : MonoBehaviour
{
    PropertyBarrier propertyBarrier;

    private void Awake()
    {
        propertyBarrier = GetComponent<PropertyBarrier>();

        propertyBarrier.Interactables = propertyBarrier.GetPropertyManager.transform.GetComponentsInChildren<GrabbableNetworkController>().ToList();
    }
}
