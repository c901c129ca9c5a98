/*
 * Each frame the local rotation changes, it reports the angle moved since the last report, divided
 * by angleWhereNormalizedOneHit. With the default 60, a 15 degree change sends 0.25.
 * Quaternion.Angle returns a size with no direction.
 */
using UnityEngine;

public class OnRotate : MonoBehaviour
{
    [SerializeField]
    private float angleWhereNormalizedOneHit = 60;
    public UnityEngine.Events.UnityEvent<float> onRotate;
    private Quaternion lastRotation;

    /// <summary>
    /// Resetting the reference on enable stops rotation made while disabled from arriving as one
    /// large jump.
    /// </summary>
    void OnEnable() {
        lastRotation = transform.localRotation;
    }

    void Update()
    {
        if (lastRotation != transform.localRotation) {
            float angleDif = Quaternion.Angle(lastRotation, transform.localRotation);
            onRotate?.Invoke(angleDif / angleWhereNormalizedOneHit);

            lastRotation = transform.localRotation;
        }
    }
}
