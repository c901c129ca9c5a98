/*
 * Raises onUpdate with the stored parameter about every timeStep seconds and at most once a frame.
 * The float, object and Transform subclasses give Unity concrete types to use.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonoUpdate<T> : MonoBehaviour
{
    [SerializeField]
    private float timeStep = 0.125f;
    public UnityEvent<T> onUpdate;
    private float currentTime;
    public T parameter;

    protected void Update()
    {
        if((currentTime += Time.deltaTime) < timeStep) { return; }
        // Resetting to zero drops the overshoot, so with timeStep 0.125 and 0.1 s frames, it fires
        // every second frame.
        currentTime = 0;
        onUpdate?.Invoke(parameter);
    }

    public void SetParameter(T newVal)
    {
        parameter = newVal;
    }
}

public class MonoUpdateFloat : MonoUpdate<float>
{
}

public class MonoUpdateGeneric : MonoUpdate<object>
{

}

public class MonoUpdateTransform : MonoUpdate<Transform>
{
}
