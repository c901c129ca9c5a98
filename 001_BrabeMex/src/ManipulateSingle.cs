/*
 * Rescales an incoming float to value times multiplier plus offset and forwards it through
 * outputEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class ManipulateSingle : MonoBehaviour
{
    public float multiplier = 1;
    public UnityEvent<float> outputEvent;
    public float offset;

    public void DoManipulation(float val)
    {
        outputEvent?.Invoke(val * multiplier + offset);
    }
}
