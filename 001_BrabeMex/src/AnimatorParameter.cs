/*
 * Binds a serializable parameter to an Animator once, and Init returns false on every later call,
 * keeping the first binding.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatorParameter
{
    internal bool initialized;
    public string parameterName;
    internal Animator animator;


    public virtual bool Init(Animator animator, string parameterName = null)
    {
        if (initialized)
            return false;

        this.animator = animator;

        // A null name keeps the parameterName already serialized on the object.
        if (parameterName != null)
        {
            this.parameterName = parameterName;
        }

        initialized = true;

        return true;
    }
}
