using System.Linq;
using System.Reflection;
using BrabeMex.AI;
using BRATAREL;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Program.Tests.P002;
using ProgramServer;
using TelegramSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The lease negotiation with Amina, an AI agent speaking through the stand-in server: her opening
    // statement opens the talk, her finalize_contract tool writes the agreed terms on the contract
    // she pushes across, and the signed contract ends with her closing statement and feedback.
    public class NegotiationTests : AgentRun
    {
        Negotiation negotiation;
        Agent amina;
        NegotiationContractTool tool;
        AIConversationManager conversation;
        SignDocument sign;
        GameObject talkArea, offer;
        PhotonView tableView;
        Route toolOutputs;

        // The negotiation table as its scene holds it, in a room on this machine, in English. Amina
        // has spoken her opening statement and the talk area is open.
        void OpenTheNegotiation()
        {
            var db = ScriptableObject.CreateInstance<VXRLTranslationDatabase>();
            db.defaultLanguage.id = "english";
            db.languages = new[] { db.defaultLanguage };
            db.entries = new[] { "opening_statement", "contract_ready", "closing_statement", "counter_offer_prompt" }.Select(key => new VXRLTranslationDatabase.Entry
            {
                key = "negotiation_" + key,
                translations = new[] { new VXRLTranslationDatabase.LanguageString { language = "english", text = key.Replace('_', ' ') } }
            }).ToArray();
            VXRLTranslationRuntimeData.FinalizeSessionDatabase(db);
            VXRLTranslationHandler.SelectedLanguage = "english";
            new GameObject("Lab report").AddComponent<LabReport>();
            MakeUser();
            amina = MakeAgent("Amina");
            amina.avatarRoot.gameObject.AddComponent<Animator>();
            tool = amina.gameObject.AddComponent<NegotiationContractTool>();
            conversation = MakeConversation("Conversation", Vector3.zero, amina);

            negotiation = LayTheTable<Negotiation>(amina, out sign);
            GameObject table = negotiation.gameObject;
            Set(negotiation, "conversationDetectionAreaObject", Child(table, "Talk Area"));
            Set(negotiation, "tutorialTextAnimator", Child(table, "Tutorial Text").AddComponent<Animator>());
            Set(negotiation, "conversationManager", conversation);
            Set(negotiation, "contractTool", tool);
            talkArea = Get<GameObject>(negotiation, "conversationDetectionAreaObject");
            table.SetActive(true);
            Assert.True(Until(() => conversation.IsInitialized && amina.IsInitialized));
            offer = Get<GameObject>(negotiation, "contractOfferGroup");
            Assert.True(Until(() => talkArea.activeSelf));
            Assert.Equal("[Amina] opening statement", conversation.Messages.Last().GetFormattedMessage());
        }

        // Amina's finalize_contract tool, called as the model calls it, writes the terms and she
        // pushes the contract across when she has said it is ready.
        void AgreeTheTerms()
        {
            Call(tool, amina, new JObject { ["rent"] = "1150", ["deposit"] = "1150", ["parking"] = "One space included", ["sublet"] = "With written consent", ["cleaning"] = "Tenant cleans" });
            Assert.True(Until(() => offer.activeSelf));
        }

        [Fact]
        public void TheAgentWritesTheAgreedTermsAndTheSignedContractEndsWithHerFeedback()
        {
            OpenTheNegotiation();

            AgreeTheTerms();
            Assert.True(negotiation.landlordSignature.activeSelf);
            Assert.Equal("1150.00", negotiation.rent.text);
            Assert.Equal("With written consent", negotiation.sublet.text);
            Assert.Equal("[Amina] contract ready", conversation.Messages.Last().GetFormattedMessage());
            Assert.True(Until(() => negotiation.contract.transform.position == negotiation.offer_position.position));

            // Signed: Amina closes, then gives her feedback, and the talk area opens again.
            OnLoop(() => sign.OnSignDocument());
            Assert.True(negotiation.tenantSignature.activeSelf);
            Assert.False(offer.activeSelf);
            Assert.True(Until(() => !talkArea.activeSelf));
            Assert.True(Until(() => talkArea.activeSelf));
            Assert.True(Until(() => negotiation.contract.transform.position == negotiation.start_position.position));
            Assert.Contains("[Amina] closing statement", conversation.Messages.Select(m => m.GetFormattedMessage()));
            // The feedback is asked of the model (said back here) and spoken as her last line.
            Assert.Contains(Requests, r => r.EndsWith("/responses"));
            Assert.Equal(4, conversation.Messages.Count);
        }

        [Fact]
        public void ACounterOfferTakesTheContractBackAndPutsTheCounterOfferPromptToAmina()
        {
            OpenTheNegotiation();
            conversation.gameObject.SetActive(false);
            var labs = conversation.gameObject.AddComponent<LabsAIConversationInterfaceBase>();
            Set(labs, "conversationManager", conversation);
            conversation.gameObject.SetActive(true);
            Set(negotiation, "agentInterface", labs);
            // The local player speaks as the conversation's user (the player rig would register it).
            typeof(PlayerUsersManager).GetMethod("AddPlayerUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(PlayerUsersManager.Instance, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, User.LocalUser });
            AgreeTheTerms();

            OnLoop(() => sign.OnCounterOffer());
            Assert.False(offer.activeSelf);
            Assert.True(Until(() => !conversation.IsBusy && conversation.Messages.Count > 3));
            Assert.Equal(new[] { "[User] counter offer prompt", "[Amina] counter offer prompt" }, conversation.Messages.Skip(2).Select(m => m.GetFormattedMessage()));
            Assert.True(Until(() => negotiation.contract.transform.position == negotiation.start_position.position));
            Assert.False(negotiation.tenantSignature.activeSelf);
        }

        [Fact]
        public void TheAssistantsContractCallWritesTheTermsSendsThemBackAndTheSignedContractEndsTheSession()
        {
            string submitted = null;
            toolOutputs = new Route("POST", "(/.*)?/threads/thread_1/runs/run_1/submit_tool_outputs", (request, match) => { submitted = request.BodyText; return Response.Json("{}"); });
            Routes.Table.Insert(0, toolOutputs);
            Agent amina = MakeAgent("Amina");
            amina.avatarRoot.gameObject.AddComponent<Animator>();
            var manager = LayTheTable<NegotiationManager>(amina, out SignDocument contract);
            manager.gameObject.SetActive(true);
            EngineLoop.Tick();

            OnLoop(() => manager.WriteContract("write_contract", "{\"rent\":\"1200\",\"deposit\":\"600\",\"parking\":\"None\",\"surprise\":\"x\"}", "call_1", "thread_1", "run_1"));
            Assert.True(Until(() => submitted != null));
            var output = (JObject)JObject.Parse(submitted)["tool_outputs"][0];
            Assert.Equal("call_1", (string)output["tool_call_id"]);
            Assert.Equal("Rent: 1200.00\n Deposit: 600.00\n Sublet: \n Cleaning: \n Parking: None", (string)output["output"]);
            // She pushes the contract across when she stops speaking.
            Assert.False(manager.landlordSignature.activeSelf);
            OnLoop(() => amina.OnStopSpeaking.Invoke());
            Assert.True(manager.landlordSignature.activeSelf);
            Assert.True(Get<GameObject>(manager, "contractOfferGroup").activeSelf);

            float signedAt = Time.time;
            OnLoop(() => contract.OnSignDocument());
            Assert.True(manager.tenantSignature.activeSelf);
            GameObject end = Get<GameObject>(manager, "endGroup");
            Assert.True(Until(() => end.activeSelf));
            Assert.True(Time.time - signedAt >= 2); // two seconds after the signing
        }

        // At another player's table the contract shows the terms the master's agent wrote: what the master
        // sends when she has written it (OnContractWritten), arriving here.
        [Fact]
        public void AnotherPlayersContractShowsTheTermsTheMasterWrote()
        {
            Agent amina = MakeAgent("Amina");
            amina.avatarRoot.gameObject.AddComponent<Animator>();
            var manager = LayTheTable<NegotiationManager>(amina, out _);
            manager.gameObject.SetActive(true);
            EngineLoop.Tick();

            OnLoop(() => tableView.SendTelegram("on_contract_written", RpcTarget.All, "1200.00", "600.00", "", "", "None"));
            Assert.Equal("1200.00", manager.rent.text);
            Assert.Equal("None", manager.parking.text);
            Assert.True(manager.landlordSignature.activeSelf);
        }

        public override void Dispose()
        {
            TelegramSystem.Telegram.Deregister(tableView);
            Routes.Table.Remove(toolOutputs);
            VXRLTranslationRuntimeData.Unload();
            VXRLTranslationHandler.SelectedLanguage = string.Empty;
            base.Dispose();
        }

        // The table both negotiations are played at, in a room on this machine: the contract with its
        // pen trigger, its two poses, its text fields and signatures (hidden), the offer and end
        // groups (hidden), the agent across the table. Left inactive for the caller to finish.
        T LayTheTable<T>(Agent agent, out SignDocument contract) where T : MonoBehaviourPun
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("G");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();
            var table = new GameObject("Table");
            table.SetActive(false);
            tableView = table.AddComponent<PhotonView>();
            tableView.ViewID = 901;
            T manager = table.AddComponent<T>();
            var contractMesh = Child(table, "Contract Mesh").AddComponent<SkinnedMeshRenderer>();
            contractMesh.gameObject.AddComponent<Animator>();
            contract = Child(table, "Contract").AddComponent<SignDocument>();
            Set(contract, "penTrigger", Child(table, "Pen Trigger").AddComponent<TriggerDelegateObject>());
            Set(manager, "contract", contract.gameObject);
            Set(manager, "start_position", Child(table, "AI holding").transform);
            Set(manager, "offer_position", Child(table, "Center table").transform);
            Get<Transform>(manager, "offer_position").position = new Vector3(0, 1, 2);
            foreach (string field in new[] { "rent", "deposit", "parking", "sublet", "cleaning" })
                Set(manager, field, Child(table, field).AddComponent<TextMeshProUGUI>());
            foreach (string field in new[] { "landlordSignature", "tenantSignature", "contractOfferGroup", "endGroup" })
            {
                Set(manager, field, Child(table, field));
                Get<GameObject>(manager, field).SetActive(false);
            }
            Set(manager, "agent", agent);
            Set(manager, "contractSkinnedMeshRenderer", contractMesh);
            Set(manager, "audio", table.AddComponent<AudioSource>());
            Set(manager, "signDocument", contract);
            return manager;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
