/*
 * Manages Agent behaviors but never initializes on its own, because Start is empty; a caller must
 * invoke Initialize, which waits until the Agent reports IsInitialized before initializing the
 * behaviors.
 */
using System.Collections;
using UnityEngine;

namespace BRATAREL
{
    public class AgentBehaviorsManager : BehaviorsManager<AgentBehavior, Agent>
    {

        /// <summary>
        /// Empty on purpose, so initializeOnAwake has no effect for this manager.
        /// </summary>
        protected override void Start()
        {

        }

        public override void Initialize()
        {
            StartCoroutine(InitializationRoutine());
        }

        private IEnumerator InitializationRoutine()
        {
            yield return new WaitUntil(() => target.IsInitialized);
            base.Initialize();
        }
    }
}
