using UnityEngine;

namespace BRATAREL
{
    public class InitializeAgent : MonoBehaviour
    {
        public GameObject agent;
        public string id; // For user session UUID (unique device id)

        void Start()
        {
            // The id identifies the user session.
            AIConversationManager.Instance.AddAgent(agent, "Sir John", id, "ash");
        }
    }
}
