/*
 * Inspector button that sends the typed text as a prompt to the local user's current conversation
 * interface.
 */
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using BrabeMex.AI;
using BRATAREL;
using DorsaVel;

public class EditorAIConversationInterface : MonoBehaviour
{
    [TextArea(minLines: 4, maxLines: 4)] 
    public string text;
    public string lastSentText;

    [Button]
    public void Submit() {
        // When connected, the prompt is routed through the network. When offline, it is handed
        // straight to the interface with the local participant.
        if (PhotonNetwork.IsConnected) {
            User.LocalUser.ConversationParticipant.CurrentConversation.GetInterface.GetComponent<LabsAIConversationInterfaceBase>().SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, text);
        }
        else {
            User.LocalUser.ConversationParticipant.CurrentConversation.GetInterface.GetComponent<LabsAIConversationInterfaceBase>().ReceivePromptRequest(text, User.LocalUser.ConversationParticipant);
        }

        lastSentText = text;
    }
}
