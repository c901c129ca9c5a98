using System.Linq;
using System.Reflection;
using BRATAREL;
using BrabeMex.AI;
using Photon.Pun;
using Program.Tests.P002;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // A player's prompt in a shared AI conversation: sent through the conversation's Labs interface from this machine
    // (the master client), it reaches the conversation as that player's line, the agent answers through the stand-in
    // server, and both lines land in the conversation's shared transcript here.
    public class SharedPromptTests : AgentRun
    {
        [Fact]
        public void APlayersPromptIsAnsweredAndBothLinesLandInTheSharedTranscript()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.NickName = "Sam";
            PhotonNetwork.CreateRoom("AI");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();
            User user = MakeUser();
            typeof(PlayerUsersManager).GetMethod("AddPlayerUser", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(PlayerUsersManager.Instance, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, user });
            Agent ana = MakeAgent("Ana");
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, ana);
            conversation.gameObject.SetActive(false);
            conversation.gameObject.AddComponent<PhotonView>().ViewID = 901;
            var labs = conversation.gameObject.AddComponent<LabsAIConversationInterface>();
            Set(labs, "conversationManager", conversation);
            conversation.gameObject.SetActive(true);
            // Ready for a prompt: a busy conversation turns one away.
            Assert.True(Until(() => conversation.IsInitialized && ana.IsInitialized && Get<bool>(labs, "hasRegisteredAgents") && !conversation.IsBusy));

            OnLoop(() => labs.SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, "Hello Ana"));
            Assert.True(Until(() => !conversation.IsBusy && conversation.Messages.Count == 2));

            Assert.Equal(new[] { "[Sam] Hello Ana", "[Ana] Hello Ana" }, conversation.Messages.Select(m => m.GetFormattedMessage()));
            Assert.Equal("\n[Sam] Hello Ana\n\n[Ana] Hello Ana\n", labs.conversationInterface.transcriptText);
            Assert.Contains(Requests, r => r.EndsWith("/responses"));
        }
    }
}
