using UnityEngine;
using UnityEngine.Events;

public class HingeSound : MonoBehaviour
{
    /// <summary>
    /// Angular speed, in radians per second, that maps to 1. At the default of 10, a speed of 5
    /// reports 0.5.
    /// </summary>
    [SerializeField] private float angularVelocityAtOne=10;
    
    private Rigidbody body;
    public UnityEvent<float> onAngularVelocityChangeNormalized;
    // Start is called before the first frame update
    void Start()
    {
        body = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        var angularVelocity = body.angularVelocity.magnitude;
        // The value is clamped to 0..1 and sent every frame, even when it hasn't changed.
        onAngularVelocityChangeNormalized?.Invoke(Mathf.Clamp01(body.angularVelocity.magnitude  / angularVelocityAtOne));
    }
}
