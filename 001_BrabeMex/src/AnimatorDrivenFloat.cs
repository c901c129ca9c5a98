/*
 * Moves an animator float at TopSpeed per second in the signed direction given, clamped to 0..1.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class AnimatorDrivenFloat : AnimatorFloat
{
    [Range(0, 1.5f)]
    public float TopSpeed = 0.5f;

    public void Increment(float direction)
    {
        Value = Mathf.Clamp(Value + TopSpeed * direction * Time.deltaTime, 0, 1);
    }
}
