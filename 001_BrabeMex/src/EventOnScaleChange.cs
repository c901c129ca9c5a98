/*
 * Polls a Transform's local scale each frame and invokes scaleChangeEvent once on any frame where
 * it differs from the last recorded scale.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnScaleChange : MonoBehaviour
{
    public Transform transform;
    public UnityEvent scaleChangeEvent;

    Vector3 oldScale;

    void Start()
    {
        oldScale = transform.localScale;
    }

    void Update()
    {
        if (transform.localScale != oldScale)
        {
            oldScale = transform.localScale;
            scaleChangeEvent.Invoke();
        }
    }
}
