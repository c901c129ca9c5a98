/*
 * Carries the same speaker, state and busy sync as the Photon-observed manager, but through a
 * selection bubble peer. The state travels as a four-element array instead of a stream.
 * StreamWrite packs it on the sender, and StreamRead unpacks it on the receivers.
 */
using UnityEngine;
using BrabeMex.AI;
using Photon.Pun;
using BRATAREL;
using DorsaVel;
using CreatorSpace;

public class MultiplayerAIConversationManagerSpawnable : AIConversationManager, SelectionBubble.IPeerNoLayout {
    private SelectionBubble.IPeerNoLayout peer;
    private bool registered;
    private bool lastBusyState = false;

    private void OnEnable() {
        // OnEnable runs on every enable, so the flag limits registration to once. It waits for the
        // bubble that belongs to the enclosing SpawnableData object.
        if (registered) return;
        registered = true;
        SelectionBubble.OnBubbleReady(transform.GetComponentInParent<SpawnableData>().gameObject, bubble => {
            peer = this;
            peer.RegisterPeer();
        });
    }

    public object[] StreamWrite() {
        bool isUser = false;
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
        // Order is speaker flag, speaker index, state as an int, then busy. StreamRead reads the
        // fields by these same positions.
        return new object[] { isUser, index, (int)CurrentState, IsBusy };
    }
    public void StreamRead(object[] data) {
        // Arrays that are null or shorter than four elements are ignored entirely, which leaves
        // the current state unchanged.
        if (data == null || data.Length < 4) return;

        object userObj = data[0];
        object index = data[1];
        object stateObj = data[2];
        object busyObj = data[3];

        // This is to correct typecasts that Photon makes potentially
        if (userObj is bool isUser && index is int userIndex){
            // -1 clears the speaker. A failed user lookup, or an agent index out of range, leaves
            // the speaker unchanged.
            if (userIndex == -1){
                activeSpeaker = null;
            }
            else if (isUser){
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
            // The busy flag is applied only on change, tracked through lastBusyState.
            if (lastBusyState != busyState) {
                SetBusy(busyState);
                lastBusyState = busyState;
            }
        }
    }

    public void RegisterMessages() {}
}
