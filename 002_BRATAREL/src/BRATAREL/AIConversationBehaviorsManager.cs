/*
 * Conversation behaviors manager that postpones the shared initialization until its
 * AIConversationManager target reports IsInitialized, polling each frame in a coroutine; when
 * initializeOnAwake is set, Start triggers this itself.
 */
using System.Collections;
using UnityEngine;

namespace BRATAREL
{
    public class AIConversationBehaviorsManager : BehaviorsManager<AIConversationBehavior, AIConversationManager>
    {

        protected override void Start()
        {
            if (initializeOnAwake)
            {
                Initialize();
            }
        }

        public override void Initialize()
        {
            StartCoroutine(InitializationRoutine());
        }

        private IEnumerator InitializationRoutine()
        {
            yield return new WaitUntil(() => target.IsInitialized);
            // base.Initialize returns early once it has run, so overlapping coroutines still
            // initialize the behaviors only once.
            base.Initialize();
        }
    }
}
