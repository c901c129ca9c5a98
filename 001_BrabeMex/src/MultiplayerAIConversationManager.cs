/*
 * Keeps a conversation's active speaker, state and busy flag in step across clients through Photon
 * view serialization. The writer encodes the speaker as a flag and an index: a player ID for a
 * user, or a position in Agents for an agent. Readers turn that index back into a participant.
 */
using UnityEngine;
using BrabeMex.AI;
using Photon.Pun;
using BRATAREL;
using DorsaVel;

public class MultiplayerAIConversationManager : AIConversationManager, IPunObservable {
    // Track the last known busy state
    private bool lastBusyState = false;
    
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.IsWriting){
            // Owner is sending their state
            bool isUser = false;
            // -1 means there is no speaker, and FindIndex also yields -1 when the agent is not in
            // Agents. Readers then clear the speaker.
            int index = -1;
            if (GetActiveSpeaker != null) {
                if (GetActiveSpeaker.user != null) {
                    isUser = true;
                    PlayerUsersManager.Instance.TryGetIDFromUser(GetActiveSpeaker.user, out index);
                }
                else if (GetActiveSpeaker.agent != null) {
                    isUser = false; // doesnt matter
                    index = Agents.FindIndex(agent => agent == GetActiveSpeaker.agent);
                }
            }
            // The four values must be written in this order and read back in the same order below.
            stream.SendNext(isUser);
            stream.SendNext(index);
            stream.SendNext((int)CurrentState);  // Send as int since enums can't be serialized directly
            stream.SendNext(IsBusy);  // Send the busy state
        }
        else{
            // Other clients are receiving the state
            object userObj = stream.ReceiveNext();
            object index = stream.ReceiveNext();
            object stateObj = stream.ReceiveNext();
            object busyObj = stream.ReceiveNext();

            // This is to correct typecasts that Photon makes potentially
            if (userObj is bool isUser && index is int userIndex){
                if (userIndex == -1){
                    activeSpeaker = null;
                }
                else if (isUser){
                    // If the user lookup fails, the previous speaker is kept rather than cleared.
                    if (PlayerUsersManager.Instance.TryGetUser(userIndex, out User user))
                        activeSpeaker = user.ConversationParticipant;
                }
                else if (userIndex >= 0 && userIndex < Agents.Count){
                    activeSpeaker = Agents[userIndex].GetConversationParticipant;
                }
            }
            else{
                activeSpeaker = null;
            }

            if (stateObj is int newState){
                SetState((ConversationState)newState);
            }
            
            // Update the busy state
            if (busyObj is bool busyState){
                // SetBusy is called only when the received flag differs from the last applied one,
                // so repeated packets carrying the same value do nothing.
                if (lastBusyState != busyState) {
                    SetBusy(busyState);
                    lastBusyState = busyState;
                }
            }
        }
    }
}
