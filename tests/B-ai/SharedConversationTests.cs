using System.Collections.Generic;
using System.Reflection;
using Autohand;
using BRATAREL;
using BrabeMex.AI;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // An AI conversation in a shared room: the conversation's zone comes on once the room is ready; the local player whose
    // body enters it joins the conversation and their microphone opens; starting to talk asks the master client (this
    // machine) for the floor and gets it; leaving the zone takes them out, frees the floor and mutes the microphone.
    public class SharedConversationTests : AiRun
    {
        // The engine's call on a trigger that a body's collider enters or leaves.
        static void Touch(TriggerHandler trigger, string message, Collider body)
        {
            typeof(TriggerHandler).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trigger, new object[] { body });
        }

        [Fact]
        public void APlayerInTheZoneTakesTheFloorByTalkingAndFreesItOnLeaving()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("AI");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();

            // The local player's rig and their conversation user, known by their actor number.
            new GameObject("Player").AddComponent<AutoHandPlayer>().headCamera = new GameObject("Head").AddComponent<Camera>();
            var userObject = new GameObject("Labs User");
            userObject.AddComponent<AIConversationParticipant>();
            User user = userObject.AddComponent<LabsAIConversationUser>();
            typeof(PlayerUsersManager).GetMethod("AddPlayerUser", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(PlayerUsersManager.Instance, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, user });

            var mic = new GameObject("Microphone");
            mic.SetActive(false);
            var microphone = mic.AddComponent<LabsAIMicrophoneManager>();
            var recorder = mic.AddComponent<VoiceRecordingManagerNoThreshold>();
            microphone.voiceRecordingManager = recorder;
            Set(microphone, "microphoneHandler", mic.AddComponent<LabsMicrophoneHandler>());
            mic.SetActive(true);

            var room = new GameObject("Conversation");
            room.SetActive(false);
            room.AddComponent<PhotonView>().ViewID = 901;
            var conversation = room.AddComponent<AIConversationManager>();
            room.AddComponent<AIConversationInterface>();
            Set(conversation, "agents", new List<Agent>());
            var zone = new GameObject("Zone");
            zone.transform.SetParent(room.transform);
            var zoneCollider = zone.AddComponent<SphereCollider>();
            var trigger = zone.AddComponent<TriggerHandler>();
            var participants = room.AddComponent<PlayerConversationParticipantManager>();
            Set(participants, "conversationManager", conversation);
            Set(participants, "triggerHandler", trigger);
            room.SetActive(true);
            EngineLoop.Run(1);
            Assert.True(Until(() => zoneCollider.enabled, 120));
            Assert.True(microphone.IsMuted);

            var body = new GameObject("Body");
            body.tag = "Player";
            body.AddComponent<Rigidbody>();
            var bodyCollider = body.AddComponent<CapsuleCollider>();
            OnLoop(() => Touch(trigger, "OnTriggerEnter", bodyCollider));
            Assert.Contains(user, conversation.Users);
            Assert.False(microphone.IsMuted);

            OnLoop(recorder.StartRecording);
            Assert.True(Until(() => conversation.GetActiveSpeaker == user.ConversationParticipant, 10));
            Assert.NotNull(conversation.GetActiveSpeaker);

            OnLoop(() => Touch(trigger, "OnTriggerExit", bodyCollider));
            Assert.DoesNotContain(user, conversation.Users);
            Assert.Null(conversation.GetActiveSpeaker);
            Assert.True(microphone.IsMuted);
        }
    }
}
