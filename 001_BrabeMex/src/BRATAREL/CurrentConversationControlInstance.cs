/*
 * Forwards a JSON key to the local user's current conversation, which speaks it.
 */
using UnityEngine;

namespace BRATAREL
{
    public class CurrentConversationControlInstance : MonoBehaviour
    {
        public void SpeakJSONKey(string jsonKey)
        {
            User.LocalUser.CurrentConversationSpeakJSONKey(jsonKey);
        }
    }
}
