/*
 * Base for plain serializable strategy objects that act on a host GameObject as if they were
 * components. It stores the host, exposes its transform and GetComponent, and tracks one-time
 * initialization. Subclasses report their kind as an int through GetFunctionType, which the static
 * Validate compares with the enum chosen in the inspector.
 */
using System;
using UnityEngine;

namespace FollowScript
{



    public abstract class MonoOperation 
    {
        [SerializeField, HideInInspector]
        GameObject gameObject;
        [NonSerialized]
        protected bool initialized = false;

        public abstract int GetFunctionType();

        /// <summary>
        /// Returns true only on the first call and false afterwards, so overrides can skip setup
        /// that already ran.
        /// </summary>
        public virtual bool Init()
        {
            if (initialized == true)
                return false;
            initialized = true;
            return true;
        }

        public virtual bool Validate(int type)
        {
            return GetFunctionType() == type;
        }

        /// <summary>
        /// A null operation counts as invalid, which Follow uses as the signal to build a new one.
        /// </summary>
        public static bool Validate(MonoOperation monoFunction, int type)
        {
            if (monoFunction == null)
                return false;
            return monoFunction.Validate(type);
        }


        public MonoOperation(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public GameObject GameObject { get { return gameObject; } }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();

        }
    }

}
