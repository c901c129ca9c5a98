/*
 * Base for components bound to a target of type T: Initialize stores the target, marks the
 * component initialized and enables it, so a component that starts disabled becomes active once
 * initialized.
 */
using NaughtyAttributes;
using UnityEngine;

namespace BRATAREL
{
    public class CustomBehaviour<T> : MonoBehaviour where T: MonoBehaviour
    {
        [SerializeField, ReadOnly] protected bool isInitialized;

        public bool IsInitialized => isInitialized;

        public T target { get; protected set; }

        public virtual void Initialize(T target)
        {
            this.target = target;
            isInitialized = true;
            enabled = true;
        }
    }

}
