/*
 * Holds inspector references to a conversation interface, a toggle button and a name label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BRATAREL
{
    public class AgentGUI : MonoBehaviour
    {
        public AIConversationInterface agentInterface;
        public Button toggleGUIButton;
        public TextMeshProUGUI agentNameTag;
    }
}
