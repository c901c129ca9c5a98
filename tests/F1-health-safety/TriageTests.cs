using Autohand;
using BrabeMex.MassCasualty;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // Mass-casualty triage: the trainee tags each victim; the tag shows on the victim and both
    // wristbands, and at the end the grade sheets score each tag against the victim's true one.
    public class TriageTests : HealthSafetyRun
    {
        readonly Material red = new Material((Shader)null), yellow = new Material((Shader)null);
        GradeSystem grades;

        Victim MakeVictim(string name, TriageTag correct, int viewId)
        {
            var go = Inactive(name);
            go.AddComponent<PhotonView>().ViewID = viewId;
            go.AddComponent<UnityEngine.AI.NavMeshAgent>();
            go.AddComponent<AINavigator>();
            go.AddComponent<AINavigatorNetworked>();
            var status = go.AddComponent<VictimStatus>();
            status.canBeStabilizedNow = false;
            var victim = go.AddComponent<Victim>();
            Set(victim, "correctTag", correct);
            Set(victim, "status", status);
            Set(victim, "interactionHandler", go.AddComponent<VictimInteractionHandler>());
            var ui = Inactive("Interaction UI", go.transform);
            var panel = ui.AddComponent<VictimInteractionInterface>();
            Set(panel, "canvasGroup", ui.AddComponent<CanvasGroup>());
            Set(panel, "radialLayout", Child<RadialLayout>(ui, "Radial"));
            Set(victim, "interactionInterface", panel);
            var dialog = ScriptableObject.CreateInstance<NPCDialog>();
            dialog.firstName = name;
            dialog.lastName = "Doe";
            Set(victim, "dialog", dialog);
            var tag = Child<MeshRenderer>(go, "Tag");
            tag.sharedMaterial = new Material((Shader)null);
            Set(victim, "tagRenderer", tag);
            Set(victim, "leftWristBand", Child<MeshRenderer>(go, "Left Band"));
            Set(victim, "rightWristBand", Child<MeshRenderer>(go, "Right Band"));
            Set(victim, "controlChildRenderers", go.AddComponent<ControlChildRenderers>());
            var pulse = Inactive("Pulse", go.transform);
            pulse.AddComponent<HandCounter>();
            Set(victim, "heartBeat", pulse.AddComponent<Heartbeat>());
            pulse.SetActive(true);
            foreach (var wrist in new[] { "wristL", "wristR" })
            {
                var grab = Child<Grabbable>(go, wrist);
                grab.gameObject.AddComponent<GrabbablePose>();
                Set(victim, wrist, grab);
            }
            var sheet = Child<VictimGradeSheet>(go, "Grade Sheet");
            sheet.template = Child<TextMeshProUGUI>(go, "Line");
            Set(sheet, "group", Child<VerticalLayoutGroup>(sheet.gameObject, "Lines"));
            Set(victim, "victimGradeSheet", sheet);
            return victim;
        }

        (Victim, Victim) MakeIncident()
        {
            Room();
            Report();
            var manager = Inactive("CallaTix Manager");
            manager.AddComponent<PhotonView>().ViewID = 940;
            var calla = manager.AddComponent<CallaTixManager>();
            calla.redTriageTagMat = red;
            calla.yellowTriageTagMat = yellow;
            manager.SetActive(true);
            grades = new GameObject("Grade System").AddComponent<GradeSystem>();
            var crush = MakeVictim("Crush", TriageTag.RED, 941);
            var sprain = MakeVictim("Sprain", TriageTag.GREEN, 942);
            var sim = Inactive("Simulation");
            sim.AddComponent<PhotonView>().ViewID = 943;
            sim.AddComponent<SimulationInstance>().victims = new[] { crush, sprain };
            sim.SetActive(true);
            crush.gameObject.SetActive(true);
            sprain.gameObject.SetActive(true);
            EngineLoop.Run(2);
            return (crush, sprain);
        }

        static void Tag(Victim victim, string tag)
        {
            OnLoop(() => victim.SetTag(tag));
            EngineLoop.Run(1);
        }

        [Fact]
        public void TaggedVictimsWearTheirTagAndTheGradeCountsTheRightOnes()
        {
            var (crush, sprain) = MakeIncident();
            Tag(crush, "red");
            Tag(sprain, "Yellow");

            Assert.Equal(TriageTag.RED, crush.CurrentTag);
            Assert.Same(red, Get<MeshRenderer>(crush, "leftWristBand").material);
            Assert.Same(red, Get<MeshRenderer>(crush, "rightWristBand").material);
            Assert.True(Get<MeshRenderer>(crush, "tagRenderer").gameObject.activeSelf);
            Assert.Equal(TriageTag.YELLOW, sprain.CurrentTag);
            Assert.False(crush.Busy);

            // Per victim: the tag, and whether an ambulance was needed and used (neither was).
            grades.Grade();
            Assert.Equal(4, grades.bestPossibleScore);
            Assert.Equal(3, grades.currentScore);
            var lines = sprain.GradeSheet.GetComponentsInChildren<TextMeshProUGUI>(true);
            Assert.Contains(lines, l => l.text == "Given Tag: <color=red>YELLOW");
        }

        [Fact]
        public void AnUnknownTagOrTheSameTagAgainChangesNothing()
        {
            var (crush, _) = MakeIncident();
            Tag(crush, "red");
            int unchanged = 0;
            Get<Victim.TagEvents>(crush, "tagEvents").onTagNoChange.AddListener(() => unchanged++);

            Tag(crush, "purple");
            Assert.Equal(TriageTag.RED, crush.CurrentTag);
            Tag(crush, "RED");
            Assert.Equal(1, unchanged);
            Assert.Same(red, Get<MeshRenderer>(crush, "leftWristBand").material);
        }
    }
}
