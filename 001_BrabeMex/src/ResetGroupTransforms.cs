/*
 * Calls ResetObjectTransform on each InitialTransformReset in the serialized array, in array
 * order.
 */
using UnityEngine;

public class ResetGroupTransforms : MonoBehaviour
{
    [SerializeField]
    private InitialTransformReset[] objectsToReset;

    public void ResetObjectTransforms()
    {
        foreach (InitialTransformReset p in objectsToReset)
        {
            p.ResetObjectTransform();
        }
    }
}
