using System.Linq;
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
        [Fact]
        public void TheAgentWritesTheAgreedTermsAndTheSignedContractEndsWithHerFeedback()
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
            db.entries = new[] { "opening_statement", "contract_ready", "closing_statement" }.Select(key => new VXRLTranslationDatabase.Entry
            {
                key = "negotiation_" + key,
                translations = new[] { new VXRLTranslationDatabase.LanguageString { language = "english", text = key.Replace('_', ' ') } }
            }).ToArray();
            VXRLTranslationRuntimeData.FinalizeSessionDatabase(db);
            VXRLTranslationHandler.SelectedLanguage = "english";
            new GameObject("Lab report").AddComponent<LabReport>();
            MakeUser();
            Agent amina = MakeAgent("Amina");
            amina.avatarRoot.gameObject.AddComponent<Animator>();
            var tool = amina.gameObject.AddComponent<NegotiationContractTool>();
            AIConversationManager conversation = MakeConversation("Conversation", Vector3.zero, amina);

            var table = new GameObject("Table");
            table.SetActive(false);
            table.AddComponent<PhotonView>().ViewID = 901;
            var negotiation = table.AddComponent<Negotiation>();
            var contractMesh = Child(table, "Contract Mesh").AddComponent<SkinnedMeshRenderer>();
            contractMesh.gameObject.AddComponent<Animator>();
            var sign = Child(table, "Contract").AddComponent<SignDocument>();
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
            GameObject talkArea = Get<GameObject>(negotiation, "conversationDetectionAreaObject");
            table.SetActive(true);
            Assert.True(Until(() => conversation.IsInitialized && amina.IsInitialized));

            // The opening statement is spoken; when Amina stops, the talk area opens.
            Assert.True(Until(() => talkArea.activeSelf));
            Assert.Equal("[Amina] opening statement", conversation.Messages.Last().GetFormattedMessage());

            Call(tool, amina, new JObject { ["rent"] = "1150", ["deposit"] = "1150", ["parking"] = "One space included", ["sublet"] = "With written consent", ["cleaning"] = "Tenant cleans" });
            Assert.True(Until(() => negotiation.landlordSignature.activeSelf));
            Assert.Equal("1150.00", negotiation.rent.text);
            Assert.Equal("With written consent", negotiation.sublet.text);
            Assert.Equal("[Amina] contract ready", conversation.Messages.Last().GetFormattedMessage());
            GameObject offer = Get<GameObject>(negotiation, "contractOfferGroup");
            Assert.True(offer.activeSelf);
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

        public override void Dispose()
        {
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
