using System.Collections.Generic;
using BrabeMex.Startup;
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
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var patient = new GameObject("Patient").AddComponent<PatientCondition>();
            patient.data = ScriptableObject.CreateInstance<PatientData>();
            patient.defaultData = ScriptableObject.CreateInstance<PatientData>();
            patient.defaultData.Weight = 150;
            patient.defaultData.FVC1 = 3.1f;
            var verify = new GameObject("Clipboard").AddComponent<VerifyClipboard>();
            verify.taskName = "Spirometry";
            int first = 0, all = 0;
            verify.onVerifyFirst.AddListener(() => first++);
            verify.onVerify.AddListener(() => all++);
            (ClipboardAnswers entry, InputField input) Entry(string name)
            {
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
            EngineLoop.Run(1);

            weightInput.text = "150.0";
            weight.CheckWeight();
            Assert.False(weight.correct);
            Assert.Equal(Color.red, weight.GetComponent<Button>().colors.normalColor);
            weightInput.text = "150";
            weight.CheckWeight();
            Assert.False(weight.GetComponent<Button>().interactable);

            fvcInput.text = "3.05";
            fvc.Fvc1();
            Assert.True(fvc.correct);
            Assert.Equal(1, first);
            Assert.Equal(1, all);
            Assert.Contains(log, l => l.Contains("incorrectly identified the weight of the patient as 150.0 lbs"));
            Assert.Contains(log, l => l.Contains("correctly identified the weight of the patient as 150 lbs"));
            Assert.Contains(log, l => l.EndsWith("Student finished Spirometry\n"));
        }
    }
}
