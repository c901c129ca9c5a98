using System.Linq;
using System.Reflection;
using BrabeMex.AI;
using BRATAREL;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Program.Tests.P002;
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

        // The negotiation table as its scene holds it, in a room on this machine, in English. Amina
        // has spoken her opening statement and the talk area is open.
        void OpenTheNegotiation()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("G");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();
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

            var table = new GameObject("Table");
            table.SetActive(false);
            table.AddComponent<PhotonView>().ViewID = 901;
            negotiation = table.AddComponent<Negotiation>();
            var contractMesh = Child(table, "Contract Mesh").AddComponent<SkinnedMeshRenderer>();
            contractMesh.gameObject.AddComponent<Animator>();
            sign = Child(table, "Contract").AddComponent<SignDocument>();
            Set(sign, "penTrigger", Child(table, "Pen Trigger").AddComponent<TriggerDelegateObject>());
            negotiation.contract = sign.gameObject;
            negotiation.start_position = Child(table, "AI holding").transform;
            negotiation.offer_position = Child(table, "Center table").transform;
            negotiation.offer_position.position = new Vector3(0, 1, 2);
            foreach (string field in new[] { "rent", "deposit", "parking", "sublet", "cleaning" })
                typeof(Negotiation).GetField(field).SetValue(negotiation, Child(table, field).AddComponent<TextMeshProUGUI>());
            negotiation.landlordSignature = Child(table, "Landlord Signature");
            negotiation.tenantSignature = Child(table, "Tenant Signature");
            foreach (string field in new[] { "contractOfferGroup", "endGroup", "conversationDetectionAreaObject" })
                Set(negotiation, field, Child(table, field));
            Set(negotiation, "agent", amina);
            Set(negotiation, "contractSkinnedMeshRenderer", contractMesh);
            Set(negotiation, "audio", table.AddComponent<AudioSource>());
            Set(negotiation, "tutorialTextAnimator", Child(table, "Tutorial Text").AddComponent<Animator>());
            Set(negotiation, "conversationManager", conversation);
            Set(negotiation, "contractTool", tool);
            Set(negotiation, "signDocument", sign);
            foreach (GameObject hidden in new[] { negotiation.landlordSignature, negotiation.tenantSignature, Get<GameObject>(negotiation, "contractOfferGroup") })
                hidden.SetActive(false);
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
            EngineLoop.Run(70);
            Assert.Equal(negotiation.offer_position.position, negotiation.contract.transform.position);

            // Signed: Amina closes, then gives her feedback, and the talk area opens again.
            OnLoop(() => sign.OnSignDocument());
            Assert.True(negotiation.tenantSignature.activeSelf);
            Assert.False(offer.activeSelf);
            Assert.True(Until(() => !talkArea.activeSelf));
            Assert.True(Until(() => talkArea.activeSelf));
            Assert.Equal(negotiation.start_position.position, negotiation.contract.transform.position);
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
            EngineLoop.Run(70);
            Assert.Equal(negotiation.start_position.position, negotiation.contract.transform.position);
            Assert.False(negotiation.tenantSignature.activeSelf);
        }

        public override void Dispose()
        {
            TelegramSystem.Telegram.Deregister(negotiation?.photonView);
            VXRLTranslationRuntimeData.Unload();
            VXRLTranslationHandler.SelectedLanguage = string.Empty;
            base.Dispose();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
