/*
 * Keeps a cached float mirrored to an animator parameter and notifies listeners through OnChanged
 * whenever the value is set or first read.
 */
using System;
using UnityEngine;
using NaughtyAttributes;

[Serializable]
public class AnimatorFloat : AnimatorParameter
{
    [ReadOnly]
    [SerializeField]
    internal float value;
    public FloatEvent OnChanged = new FloatEvent();

    public float Value
    {
        get { return value; }
        set
        {
            // The animator is written before the cache, and OnChanged fires on every set, even
            // when the value is unchanged.
            animator.SetFloat(parameterName, value);
            this.value = value;
            OnChanged?.Invoke(this.value);
        }
    }

    public override bool Init(Animator animator, string parameterName = null)
    {
        if (!base.Init(animator, parameterName))
            return false;

        // Seeds the cache from the animator's current value, not the serialized one; a repeated
        // Init stops at the base check and skips this.
        value = animator.GetFloat(this.parameterName);
        OnChanged?.Invoke(value);

        return true;
    }
}
