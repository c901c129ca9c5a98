/*
 * Generic registry that collects every T1 behavior on its object and children in Awake and, when
 * Initialize runs, hands each enabled one the shared T2 target. A missing target logs an error and
 * allows a retry, while a successful run blocks all later calls. Start does nothing here, so
 * subclasses decide whether and when to initialize.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace BRATAREL
{
    public class BehaviorsManager<T1, T2> : MonoBehaviour where T1 : CustomBehaviour<T2> where T2 : MonoBehaviour
    {
        [SerializeField] protected T2 target;

        [SerializeField, ReadOnly] protected List<T1> behaviors = new List<T1>();

        [Tooltip("If true, behaviors will be initialized on Start. Otherwise, you will need to call Initialize() manually.")]
        public bool initializeOnAwake = true;
        private bool isInitialized = false;

        void Awake()
        {
            // This replaces the whole list, including any serialized entries.
            behaviors = GetComponentsInChildren<T1>().ToList();
        }

        protected virtual void Start()
        {
        }

        public void AddBehavior(T1 behavior)
        {
            behaviors.Add(behavior);
        }

        public void RemoveBehavior(T1 behavior)
        {
            behaviors.Remove(behavior);
        }

        public virtual void Initialize()
        {
            if (isInitialized) return;
            if (target == null)
            {
                Debug.LogError("Target is not set for " + GetType().Name);
                return;
            }

            foreach (var behavior in behaviors)
            {
                // Disabled behaviors are skipped and are not revisited, since later calls return
                // early.
                if (behavior.enabled)
                {
                    behavior.Initialize(target);
                }
            }
            isInitialized = true;        
        }


    }
}
