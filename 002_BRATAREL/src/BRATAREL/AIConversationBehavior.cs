/*
 * Empty specialization of CustomBehaviour whose target is an AIConversationManager.
 */
using UnityEngine;

namespace BRATAREL
{
    public class AIConversationBehavior : CustomBehaviour<AIConversationManager>
    {

    }
}
