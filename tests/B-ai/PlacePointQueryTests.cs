using System.Linq;
using Autohand;
using BRATAREL;
using Photon.Pun;
using Program.Tests.P002;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // An AI place point in a room on this machine (the master client): an object set on it is put to the agent through
    // the stand-in server, and the agent's answer about it lands in the conversation.
    public class PlacePointQueryTests : AgentRun
    {
        [Fact]
        public void AnObjectPlacedOnThePointGetsTheAgentsAnswerAboutIt()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("AI");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();
            MakeUser();
            Agent ana = MakeAgent("Ana");
            ana.instructions = "You are an anatomy teacher.";
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, ana);
            Assert.True(Until(() => conversation.IsInitialized && ana.IsInitialized && !conversation.IsBusy));

            var spot = new GameObject("Query Spot");
            spot.SetActive(false);
            spot.AddComponent<PhotonView>().ViewID = 901;
            var point = spot.AddComponent<PlacePointNetworked>();
            var query = spot.AddComponent<AIPlacepointQuery>();
            Set(query, "agent", ana);
            Set(query, "conversationManager", conversation);
            Set(query, "placePoint", point);
            spot.SetActive(true);
            var kidney = new GameObject("Kidney");
            kidney.AddComponent<PhotonView>().ViewID = 902;
            var grabbable = kidney.AddComponent<Grabbable>();
            EngineLoop.Run(2);

            OnLoop(() => point.Place(grabbable));
            Assert.True(Until(() => conversation.Messages.Count == 1 && !conversation.IsBusy));

            // The server says back the placement prompt as the agent's answer.
            Assert.StartsWith("[Ana] A student just placed a Kidney in front of you.", conversation.Messages.Single().GetFormattedMessage());
            Assert.Contains(Requests, r => r.EndsWith("/responses"));
        }
    }
}
