/*
 * Grows the scale linearly from its starting size: with a starting scale of 1 and maxScale 0.5, a
 * value of 0.5 gives 1.25 on each axis.
 */
using UnityEngine;

public class CarpentryBucket : MonoBehaviour
{
    private Vector3 initScale;

    [SerializeField] private float maxScale;

    private void Awake()
    {
        initScale = transform.localScale;
    }

    public void SetScale(float normalizedValue)
    {
        transform.localScale = initScale + Vector3.one * (maxScale * normalizedValue);
    }
}
