/*
 * Tracks the local player moving in and out of a conversation zone, using the trigger handler's
 * "Player" tag events, and keeps every client's view of that conversation in step. On entry, it
 * unmutes the range mute unless a manual device is used. It then adds the local user to the
 * conversation manager, hands that manager to the microphone manager, hooks recording start to a
 * speaker request to the master, and tells the other clients. Exit undoes these steps, either at
 * once or after a grace period that a re-entry cancels. Remote clients add or remove the matching
 * User in OnOtherUserEnter and OnOtherUserExit. The master grants the speaker role in
 * RequestBecomeSpeaker. The zone's colliders stay disabled until the Photon room is ready. The
 * base RPC methods do nothing, and subclasses supply the transport.
 */
using System.Collections;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.AI
{
    using Photon.Realtime;
    using BRATAREL;

    public class PlayerConversationParticipantManagerBase : VXRLCallbacksPun
    {
        /// <summary>
        /// The conversation this zone adds users to and whose active speaker it manages.
        /// </summary>
        [SerializeField]private AIConversationManager conversationManager;
        [SerializeField] private TriggerHandler triggerHandler;

        public UnityEvent onLocalUserEnter, onLocalUserExit;
        public UnityEvent onOtherUserEnter, onOtherUserExit;

        [Header("Grace Period Settings")]
        [SerializeField] private float exitGracePeriod = 1.0f;
        /// <summary>
        /// Off by default, so leaving the trigger exits the conversation immediately.
        /// </summary>
        [SerializeField] private bool enableGracePeriod = false;

        /// <summary>
        /// Only colliders that were enabled at initialization, so colliders switched off in the
        /// scene stay off when the set is re-enabled.
        /// </summary>
        private Collider[] allColliders;
        private bool collidersEnabled = false;
        /// <summary>
        /// isInGracePeriod and pendingExitUser together identify a pending exit, and both are
        /// cleared whenever it is cancelled or carried out.
        /// </summary>
        private bool isInGracePeriod = false;
        private Coroutine gracePeriodCoroutine;
        private User pendingExitUser;

        /// <summary>
        /// Lets OnDestroy unsubscribe only when OnLocalStartTalking is currently hooked.
        /// </summary>
        private bool isSubscribed;

        /// <summary>
        /// When true, entering the trigger does not lift the range mute, and the mute is left to
        /// ManualJoinConversation and ManualLeaveConversation.
        /// </summary>
        [SerializeField, Tooltip("If you are manually controlling when the player starts/stops recording, like using a physical grabbable microphone, disable this")] 
        private bool useManualConversationEnterDevice = false;

        protected virtual void Start()
        {
            Initialize();
        }

        void Initialize()
        {
            // The tag dictionary must exist before ContainsKey and Add are used on it.
            if (triggerHandler.tags == null) triggerHandler.tags = new TriggerHandler.String_TriggerEventWrapperDictionary();
            triggerHandler.SetCheckByTag(true);
            // Both branches attach the same enter and exit listeners; the first also creates the
            // "Player" entry. Each listener passes the Rigidbody of the collider that touched the
            // trigger.
            if (!triggerHandler.tags.ContainsKey("Player"))
            {
                TriggerHandler.TriggerEventWrapper handler = new TriggerHandler.TriggerEventWrapper();
                triggerHandler.tags.Add("Player",handler);
                triggerHandler.tags["Player"].onTriggerEnter.AddListener(c => OnBodyEnterTrigger(c.GetComponent<Rigidbody>()));
                triggerHandler.tags["Player"].onTriggerExit.AddListener(c => OnBodyExitTrigger(c.GetComponent<Rigidbody>()));
            }
            else
            {
                triggerHandler.tags["Player"].onTriggerEnter.AddListener(c => OnBodyEnterTrigger(c.GetComponent<Rigidbody>()));
                triggerHandler.tags["Player"].onTriggerExit.AddListener(c => OnBodyExitTrigger(c.GetComponent<Rigidbody>()));
            }
            // The filter runs before DisableAllColliders, so it captures which colliders were on
            // originally.
            allColliders = triggerHandler.GetComponentsInChildren<Collider>(true).Where(c => c.enabled).ToArray();
            DisableAllColliders();
            // Until this coroutine finishes, the disabled colliders raise no trigger events, so
            // nobody can join before the room exists.
            StartCoroutine(CheckNetworkConditionsAndEnableColliders());
        }

        void DisableAllColliders()
        {
            foreach (var col in allColliders)
            {
                col.enabled = false;
            }
            collidersEnabled = false;
        }

        void EnableAllColliders()
        {
            // Prevents redundant execution when the colliders are already on.
            if (collidersEnabled) return; // Prevent redundant execution

            foreach (var col in allColliders)
            {
                col.enabled = true;
            }
            collidersEnabled = true;
        }

        /// <summary>
        /// Polls every 0.5 s until Photon is connected and ready, a master client is known, and the
        /// current room has at least one player. After that it enables the colliders once.
        /// </summary>
        IEnumerator CheckNetworkConditionsAndEnableColliders()
        {
            // Wait until conditions are met
            while (!(PhotonNetwork.IsConnectedAndReady && PhotonNetwork.MasterClient != null && PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.PlayerCount > 0))
            {
                yield return new WaitForSeconds(0.5f); // Adjust the delay as needed
            }

            // Enable colliders once conditions are met
            EnableAllColliders();
        }

        /// <summary>
        /// Runs when the local recording starts. It rejects locally only when some other
        /// participant already holds the speaker role. Otherwise the master makes the final
        /// decision in RequestBecomeSpeaker.
        /// </summary>
        void OnLocalStartTalking()
        {
            if (conversationManager.GetActiveSpeaker != null && conversationManager.GetActiveSpeaker != GetPlayerParticipant(PhotonNetwork.LocalPlayer.ActorNumber))
            {
                Debug.LogWarning("Cannot become active speaker when another user or agent is speaking");
                return;
            }
            RPCToMaster("RequestBecomeSpeaker", PhotonNetwork.LocalPlayer.ActorNumber);
        }

        void OnBodyEnterTrigger(Rigidbody c)
        {
            // The Rigidbody's own GameObject must also carry the "Player" tag.
            if (!c.gameObject.CompareTag("Player")) return;

            // Cancel grace period if player re-enters
            User user = LabsAIConversationUser.Instance;
            // A re-entry while an exit is pending only cancels that exit, which avoids a second
            // AddUser and a second OnRecordingStarted subscription.
            if (isInGracePeriod && pendingExitUser == user)
            {
                CancelGracePeriod();
                Debug.Log($"User {PhotonNetwork.LocalPlayer.NickName} re-entered conversation during grace period, exit cancelled");
                // Don't call normal enter logic since already in conversation
                return;
            }

            onLocalUserEnter?.Invoke();

            // Only reset the device's conversation state if we're not in the middle of a manual conversation
            if (!useManualConversationEnterDevice)
            {
                LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(false);
            }

            conversationManager.AddUser(user);
            LabsAIMicrophoneManager.Instance.SetConversation(conversationManager);

            // This subscription is what turns a local recording start into a speaker request.
            LabsAIMicrophoneManager.Instance.voiceRecordingManager.OnRecordingStarted += OnLocalStartTalking;
            isSubscribed = true;
            // Other clients identify the joining player by actor number and look up its User on
            // their side.
            RPCToOthers("on_other_user_enter", PhotonNetwork.LocalPlayer.ActorNumber);
        }

        void OnBodyExitTrigger(Rigidbody c)
        {
            if (!c.gameObject.CompareTag("Player")) return;

            User user = LabsAIConversationUser.Instance;

            if (!enableGracePeriod)
            {
                // Original behavior - immediate exit
                ExitConversation(user);
                return;
            }

            // Start grace period
            StartGracePeriod(user);
        }

        void StartGracePeriod(User user)
        {
            // A repeated exit for the same pending user does not restart the timer. For example,
            // with exitGracePeriod 1.0, leaving at t=0 and again at t=0.5 still exits at about
            // t=1.0 unless the user re-enters.
            if (isInGracePeriod && pendingExitUser == user) return;

            // Any earlier pending exit is stopped before a new one is recorded.
            CancelGracePeriod();
            isInGracePeriod = true;
            pendingExitUser = user;

            Debug.Log($"User {PhotonNetwork.LocalPlayer.NickName} left conversation radius, starting {exitGracePeriod}s grace period");
            gracePeriodCoroutine = StartCoroutine(GracePeriodRoutine(user));
        }

        void CancelGracePeriod()
        {
            if (gracePeriodCoroutine != null)
            {
                StopCoroutine(gracePeriodCoroutine);
                gracePeriodCoroutine = null;
            }
            isInGracePeriod = false;
            pendingExitUser = null;
        }

        IEnumerator GracePeriodRoutine(User user)
        {
            // WaitForSeconds uses scaled time, so the delay follows Time.timeScale.
            yield return new WaitForSeconds(exitGracePeriod);

            // Grace period expired without re-entry
            if (isInGracePeriod && pendingExitUser == user)
            {
                Debug.Log($"Grace period expired for {PhotonNetwork.LocalPlayer.NickName}, exiting conversation");
                ExitConversation(user);
            }
        }

        public void ExitConversation(User user)
        {
            Debug.Log("User" + user);
            Debug.Log("ConversationManager" + conversationManager);
            Debug.Log("GetActiveSpeaker" + conversationManager.GetActiveSpeaker);
            Debug.Log("User.ConversationParticipant" + user.ConversationParticipant);
            // Captured before RemoveUser so the comparison reflects the state while the user was
            // still a member.
            bool wasActiveSpeaker = conversationManager.GetActiveSpeaker == user.ConversationParticipant;

            onLocalUserExit?.Invoke();

            conversationManager.RemoveUser(user);

            // Mutes the range mute, and the microphone manager no longer targets any conversation.
            LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(true);
            LabsAIMicrophoneManager.Instance.SetConversation(null);

            LabsAIMicrophoneManager.Instance.voiceRecordingManager.OnRecordingStarted -= OnLocalStartTalking;
            isSubscribed = false;
            // Clears the speaker role only if the leaving local user held it, so other
            // participants can request it.
            if (wasActiveSpeaker)
            {
                conversationManager.SetActiveSpeaker(null);
            }

            RPCToOthers("on_other_user_exit",PhotonNetwork.LocalPlayer.ActorNumber);

            // Clean up grace period state
            isInGracePeriod = false;
            pendingExitUser = null;
        }

        private void OnDestroy()
        {
            // Unsubscribes only while ExitConversation has not already done so.
            if (isSubscribed)
                LabsAIMicrophoneManager.Instance.voiceRecordingManager.OnRecordingStarted -= OnLocalStartTalking;
        }
        
        // FOR INTERACTIONS OUTSIDE OF TRIGGER RANGE
        public void ManualJoinConversation()
        {
            // Only lifts the range mute; it does not add the user or hook speaker requests.
            LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(false);
        }
        public void ManualLeaveConversation()
        {
            // Only applies the range mute, without removing the user from the conversation.
            LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(true);
        }
        
        
        
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            base.OnPlayerLeftRoom(otherPlayer);
        }
        
        public static AIConversationParticipant GetPlayerParticipant(int playerActorNumber)
        {
            // Use the manager to get the participant
            return PlayerUsersManager.Instance == null? null:PlayerUsersManager.Instance.GetPlayerParticipant(playerActorNumber);
        }
        
        public static AIConversationParticipant GetPlayerParticipant(Player player)
        {
            return GetPlayerParticipant(player.ActorNumber);
        }

        /// <summary>
        /// Runs when another client reports that its player entered, with obj as that player's
        /// actor number.
        /// </summary>
        protected void OnOtherUserEnter(int obj)
        {
            Player player = PhotonNetwork.CurrentRoom.GetPlayer(obj);
            if (player == null)
            {
                Debug.LogError($"Player with actor number {obj} not found in room");
                return;
            }
            Debug.Log("User " + player.NickName + " entered conversation \"" + conversationManager.name  + "\"");

            // Add player to PlayerUsersManager tracking
            if (!PlayerUsersManager.Instance.ContainsPlayer(obj))
            {
                Debug.LogWarning($"Player {player.NickName} (ActorNumber: {obj}) not found in PlayerUsersManager. This may happen if the player joined before the local player was fully initialized.");
                // Try again after a short delay - the player might be added later
                StartCoroutine(RetryAddPlayerToConversation(obj, player));
                return;
            }

            // PlayerUsers is keyed by actor number.
            User user =  PlayerUsersManager.Instance.PlayerUsers[obj];

            conversationManager.AddUser(user);
            onOtherUserEnter?.Invoke();
        }

        IEnumerator RetryAddPlayerToConversation(int actorNumber, Player player)
        {
            // One retry only: RetryAddPlayerToConversation calls OnOtherUserEnter again only after
            // the player is found, so no further retries are started.
            yield return new WaitForSeconds(1.0f); // Wait 1 second and try again

            if (PlayerUsersManager.Instance.ContainsPlayer(actorNumber))
            {
                Debug.Log($"Retry successful: Player {player.NickName} now found in PlayerUsersManager");
                OnOtherUserEnter(actorNumber); // Retry the original method
            }
            else
            {
                Debug.LogError($"Failed to add player {player.NickName} (ActorNumber: {actorNumber}) to conversation after retry. Player still not in PlayerUsersManager.");
            }
        }

        /// <summary>
        /// Mirrors OnOtherUserEnter for a remote exit, except that a player missing from
        /// PlayerUsersManager is skipped without any retry.
        /// </summary>
        protected void OnOtherUserExit(int obj)
        {
            Player player = PhotonNetwork.CurrentRoom.GetPlayer(obj);
            if (player == null)
            {
                Debug.LogError($"Player with actor number {obj} not found in room");
                return;
            }
            Debug.Log("User " + player.NickName + " exited conversation \""+ conversationManager.name + "\"");

            // Check if player exists in PlayerUsersManager before accessing
            if (!PlayerUsersManager.Instance.ContainsPlayer(obj))
            {
                Debug.LogWarning($"Player {player.NickName} (ActorNumber: {obj}) not found in PlayerUsersManager during exit. This may happen if the player left before the local player was fully initialized.");
                return;
            }

            User user =  PlayerUsersManager.Instance.PlayerUsers[obj];

            conversationManager.RemoveUser(user);

            // Clear active speaker if the player leaving was the current active speaker
            if (conversationManager.GetActiveSpeaker == user.ConversationParticipant)
            {
                Debug.Log($"Active speaker {player.NickName} left the conversation, clearing active speaker");
                conversationManager.SetActiveSpeaker(null);
            }

            onOtherUserExit?.Invoke();
        }

        /// <summary>
        /// Runs on the master client from a RequestBecomeSpeaker message. Any existing speaker
        /// wins, whether it is another participant or the requester itself, and only an empty slot
        /// is granted to the requesting actor.
        /// </summary>
        protected void RequestBecomeSpeaker(int actorNumber)
        {
            // Check if already an active speaker
            Debug.Log("RequestBecomeSpeaker: conversationManager.GetActiveSpeaker: " + conversationManager.GetActiveSpeaker);
            if (conversationManager.GetActiveSpeaker != null)
            {
                if ((conversationManager.GetActiveSpeaker != GetPlayerParticipant(actorNumber)))
                {
                    Debug.Log(
                        "RequestBecomeSpeaker: Cannot become speaker when another user or agent is speaking");
                    return;
                }
                Debug.Log("RequestBecomeSpeaker: Already the speaker");
                return;
            }

            //Now we tell everyone that the user is the speaker
            Debug.Log("RequestBecomeSpeaker: Tell everyone " + PhotonNetwork.CurrentRoom.GetPlayer(actorNumber).NickName + " is the speaker");
            conversationManager.SetActiveSpeaker(GetPlayerParticipant(actorNumber));
        }
        
        void SetSpeaker(int actorNumber)
        {
            Debug.Log("SetSpeaker: Set " + PhotonNetwork.CurrentRoom.GetPlayer(actorNumber).NickName + " as the speaker");
            conversationManager.SetActiveSpeaker(GetPlayerParticipant(actorNumber));
        }

        /// <summary>
        /// In the base class the message is not sent, so enter and exit notifications stay local.
        /// Subclasses override this with a real transport.
        /// </summary>
        protected virtual void RPCToOthers(string key, int param)
        {
            return;
        }
        
        /// <summary>
        /// Base no-op, like RPCToOthers, so speaker requests go nowhere unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual void RPCToMaster(string key, int param)
        {
            return;
        }
        
        
    }
}
