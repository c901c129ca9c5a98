/*
 * Returns this object to its starting pose: position from the referenced transform, rotation from
 * the value captured at Start.
 */
using UnityEngine;

public class InitialTransformReset : MonoBehaviour
{
    [SerializeField] private Transform initialPosition;
    private Quaternion initialRotation;

    void Start()
    {
        initialRotation = transform.rotation;
    }

    public void ResetObjectTransform()
    {
        transform.position = initialPosition.position;
        transform.rotation = initialRotation;
    }
}
