/*
 * Lets an event or script write a value into Value.
 */
using UnityEngine;


public class SimpleThresholdReader : ThresholdReader
{
    public void SetValue(float value)
    {
        Value = value;
    }
}
