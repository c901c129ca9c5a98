/*
 * Two tests of lab paperwork. The first fills a patient clipboard's weight and FVC entries, then
 * checks each button's colour and lock, the clipboard's two verify events and the lines in the lab
 * report's log. The second signs a networked contract when a held pen's tip enters the signature
 * trigger, then drops the held contract into a counter-offer tray. Objects are built by hand, and
 * frames are pushed with EngineLoop.Run before anything is checked.
 */
using System.Collections.Generic;
using Autohand;
using BrabeMex.Misc.Tags;
using BrabeMex.Startup;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: a clipboard of a patient's readings. Each entry is checked against the patient when
    // its button is pressed; the clipboard is verified once every entry is right.
    public class ClipboardTests : EngineRun
    {
        [Fact]
        public void EntriesAreCheckedAgainstThePatientAndTheClipboardVerifiesWhenAllAreRight()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            // The report's actionLog list is read once here, and the asserts at the end look in
            // this same list for what the entries wrote.
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var patient = new GameObject("Patient").AddComponent<PatientCondition>();
            patient.data = ScriptableObject.CreateInstance<PatientData>();
            // Only defaultData is given readings, Weight 150 and FVC1 3.1, and the entries below
            // are judged against those numbers.
            patient.defaultData = ScriptableObject.CreateInstance<PatientData>();
            patient.defaultData.Weight = 150;
            patient.defaultData.FVC1 = 3.1f;
            var verify = new GameObject("Clipboard").AddComponent<VerifyClipboard>();
            verify.taskName = "Spirometry";
            // Count how many times each verify event fires, so the test can show each fires
            // exactly once.
            int first = 0, all = 0;
            verify.onVerifyFirst.AddListener(() => first++);
            verify.onVerify.AddListener(() => all++);
            (ClipboardAnswers entry, InputField input) Entry(string name)
            {
                // Each entry is a Button with a child InputField. The entry is linked to the
                // patient and the clipboard and added to the clipboard's answers, which is the
                // list the clipboard checks for completion.
                var go = new GameObject(name);
                go.AddComponent<Button>();
                var input = new GameObject("Input").AddComponent<InputField>();
                input.transform.SetParent(go.transform);
                var entry = go.AddComponent<ClipboardAnswers>();
                entry.patientCondition = patient;
                entry.verifyClipboard = verify;
                verify.answers.Add(entry);
                return (entry, input);
            }
            var (fvc, fvcInput) = Entry("FVC 1");
            var (weight, weightInput) = Entry("Weight");
            // One frame lets the new components start before any entry is checked.
            EngineLoop.Run(1);

            // "150.0" equals the weight as a number but is still marked wrong: the button turns
            // red and the log records it as incorrect.
            weightInput.text = "150.0";
            weight.CheckWeight();
            Assert.False(weight.correct);
            Assert.Equal(Color.red, weight.GetComponent<Button>().colors.normalColor);
            // The exact text "150" is accepted, and a correct entry's button stops being
            // interactable.
            weightInput.text = "150";
            weight.CheckWeight();
            Assert.False(weight.GetComponent<Button>().interactable);

            // An empty field counts as wrong and turns the button red.
            fvcInput.text = "";
            fvc.Fvc1();
            Assert.False(fvc.correct);
            Assert.Equal(Color.red, fvc.GetComponent<Button>().colors.normalColor);
            // 3.05 is accepted against a reading of 3.1, so the FVC check allows a small
            // difference.
            fvcInput.text = "3.05";
            fvc.Fvc1();
            Assert.True(fvc.correct);
            // With both entries now correct, onVerifyFirst and onVerify have each fired once, and
            // the log ends with the clipboard's taskName.
            Assert.Equal(1, first);
            Assert.Equal(1, all);
            Assert.Contains(log, l => l.Contains("incorrectly identified the weight of the patient as 150.0 lbs"));
            Assert.Contains(log, l => l.Contains("correctly identified the weight of the patient as 150 lbs"));
            Assert.Contains(log, l => l.EndsWith("Student finished Spirometry\n"));
        }
    
        [Fact]
        public void APenTouchingTheLineSignsWithThePlayersNameAndAHeldContractInTheCounterOfferTrayIsLetGo()
        {
            Scene.Room();
            PhotonNetwork.NickName = "Ada";
            // Tags are set while the object is inactive, so the Tags component already holds them
            // when it starts on activation.
            GameObject Tagged(string name, params string[] tags)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.AddComponent<Tags>().Set("tags", tags);
                go.SetActive(true);
                return go;
            }
            var contract = new GameObject("Contract");
            // The contract and the pen get distinct view IDs, 14 and 15.
            contract.AddComponent<PhotonView>().ViewID = 14;
            contract.AddComponent<Rigidbody>();
            var paper = contract.AddComponent<Grabbable>();
            var line = new GameObject("Signature line").AddComponent<TriggerDelegateObject>();
            var signature = new GameObject("Signature").AddComponent<TextMeshProUGUI>();
            var document = contract.AddComponent<SignDocument>().Set("signatureToShow", signature)
                .Set("signatureSound", contract.AddComponent<AudioSource>()).Set("penTrigger", line);
            int signed = 0, countered = 0;
            document.OnSignDocument += () => signed++;
            document.OnCounterOffer += () => countered++;
            var pen = new GameObject("Pen");
            pen.AddComponent<PhotonView>().ViewID = 15;
            pen.AddComponent<Rigidbody>();
            var penGrab = pen.AddComponent<Grabbable>();
            // Only the tip carries the "Pen" tag. The cap is tagged with nothing, so it is the
            // contact that must not sign.
            var tip = Tagged("Tip", "Pen");
            tip.transform.SetParent(pen.transform);
            var cap = Tagged("Cap");
            cap.transform.SetParent(pen.transform);
            EngineLoop.Run(1);
            // The pen is held in the left hand before any contact is sent to the signature line.
            new GameObject("Left hand").AddComponent<Hand>().TryGrab(penGrab);

            // The untagged cap enters the line and nothing is signed.
            line.SendMessage("OnTriggerEnter", cap.AddComponent<BoxCollider>());
            Assert.Equal(0, signed);
            // The tip enters the line: the document signs once, showing NickName "Ada" in black.
            line.SendMessage("OnTriggerEnter", tip.AddComponent<BoxCollider>());
            Assert.Equal(1, signed);
            Assert.Equal("Ada", signature.text);
            Assert.Equal(Color.black, signature.color);

            var hand = new GameObject("Right hand").AddComponent<Hand>();
            hand.TryGrab(paper);
            // While the right hand holds the contract, an object tagged "CounterOffer" enters the
            // contract's own trigger. The counter-offer event fires once and the contract is no
            // longer held.
            contract.SendMessage("OnTriggerEnter", Tagged("Tray", "CounterOffer").AddComponent<BoxCollider>());
            Assert.Equal(1, countered);
            Assert.False(paper.IsHeld());
        }
}
}
