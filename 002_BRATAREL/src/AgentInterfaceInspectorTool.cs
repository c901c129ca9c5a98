/*
 * Adds inspector buttons that send the text field to, or interrupt, the AIConversationInterface on
 * this GameObject, which Awake fetches.
 */
using UnityEngine;
using NaughtyAttributes;

public class AgentInterfaceInspectorTool : MonoBehaviour
{
    private BRATAREL.AIConversationInterface agentInterface;

    [TextArea(3, 10)]
    public string text;

    void Awake()
    {
        agentInterface = GetComponent<BRATAREL.AIConversationInterface>();
    }

    [Button("Send Text", EButtonEnableMode.Always)]
    public void SendText()
    {
        agentInterface.SendText(text);
    }

    [Button("Interrupt", EButtonEnableMode.Always)]
    public void Interrupt()
    {
        agentInterface.Interrupt();
    }

}
