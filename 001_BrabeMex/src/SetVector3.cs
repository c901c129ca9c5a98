/*
 * Passes a Vector3 on to the onSet listeners unchanged.
 */
using UnityEngine;
using UnityEngine.Events;

public class SetVector3 : MonoBehaviour
{
    public UnityEvent<Vector3> onSet;

    public void Set(Vector3 v)
    {
        onSet?.Invoke(v);
    }
}
