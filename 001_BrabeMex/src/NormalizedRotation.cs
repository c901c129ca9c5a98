/*
 * Eases the local Z rotation each frame toward an angle interpolated between two set angles by the
 * value given to SetValue.
 */
using UnityEngine;

public class NormalizedRotation : MonoBehaviour
{
    [SerializeField] float lerpVal = 0.25f;
    float currentValue;
    [SerializeField] float rotationAtZero;
    [SerializeField] float rotationAtOne;

    float cachedZAngle;

    public void SetValue(float newVal){
        currentValue = newVal;
    }

    void Update()
    {
        // With angles of 0 and 180, a value of 0.5 targets 90 degrees.
        float targetZ = rotationAtZero + (rotationAtOne - rotationAtZero) * currentValue;
        // LerpAngle closes lerpVal of the remaining gap each frame, taking the shortest way round.
        cachedZAngle = Mathf.LerpAngle(cachedZAngle, targetZ, lerpVal);

        transform.localRotation = Quaternion.Euler(0,0,cachedZAngle);
    }
}
