using System.Collections.Generic;
using Autohand;
using BrabeMex.MassCasualty;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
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
            go.AddComponent<UnityEngine.AI.NavMeshObstacle>();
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
            // The radial pulse is felt only while a wrist is held.
            var haptics = Inactive("Pulse Haptics", go.transform);
            foreach (var arm in new[] { "vibrationForRadialIntensityLeftArm", "vibrationForRadialIntensityRightArm" })
            {
                var vibration = haptics.AddComponent<VibrationInstance>();
                vibration.vibrationIntensity = 0f;
                Set(victim, arm, vibration);
            }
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

        static VictimPlace Seat(string name, int viewId)
        {
            var go = Inactive(name);
            go.AddComponent<PhotonView>().ViewID = viewId;
            var seat = go.AddComponent<VictimPlace>();
            Set(seat, "exitTransform", Child<Transform>(go, "Exit"));
            go.SetActive(true);
            return seat;
        }

        [Fact]
        public void TheFirstThreeVictimsInNeedOfAnAmbulanceBelongOnItsFirstTrip()
        {
            var victims = new[] { "First", "Second", "Third", "Fourth" }.Select(n => Inactive(n).AddComponent<Victim>()).ToList();
            victims.ForEach(v => v.requiresAmbulance = true);
            var sim = Inactive("Simulation").AddComponent<SimulationInstance>();
            sim.victims = victims.ToArray();
            Set(sim, "victimOrder", victims);
            sim.gameObject.SetActive(true);

            // The ambulance seats two red victims and one yellow.
            Assert.Equal(new[] { 1, 1, 1, 2 }, victims.Select(sim.GetCorrectAmbulanceTripForVictim));
        }

        [Fact]
        public void TheAmbulanceTakesItsSeatedVictimOnANumberedTripAndIsAwayUntilItReturns()
        {
            var (crush, _) = MakeIncident();
            var sim = SimulationInstance.Instance;
            sim.labReportEventUtility = new GameObject("Lab Report Events").AddComponent<LabReportEventUtility>();
            var notesGo = Inactive("Notifications");
            var notes = notesGo.AddComponent<NotificationManager>();
            var board = Child<VerticalLayoutGroup>(notesGo, "Board");
            Set(notes, "group", board);
            notes.template = Child<Notification>(Inactive("Prefabs"), "Note");
            Set(notes.template, "tmp", Child<TextMeshProUGUI>(notes.template.gameObject, "Text"));
            notesGo.SetActive(true);
            var left = Seat("Ambulance Left", 944);
            sim.ambulanceSeats = new List<VictimPlace> { left, Seat("Ambulance Right", 945) };
            sim.yellowAmbulanceSeat = Seat("Ambulance Yellow", 946);
            var redSeat = Seat("Red Tent Seat", 947);
            sim.primaryTriageSeats = new List<VictimPlace> { redSeat };
            var go = Inactive("Ambulance");
            go.AddComponent<Timer>();
            go.AddComponent<Animator>();
            var ambulance = go.AddComponent<Ambulance>();
            Set(ambulance, "ambulanceReturnCanvas", go.AddComponent<CanvasGroup>());
            Set(ambulance, "ambulanceReturnSlider", Child<Image>(go, "Return Ring"));
            Set(ambulance, "tmpTime", Child<TextMeshProUGUI>(go, "Return Time"));
            ambulance.SetAmbulanceTravelTime(10f);
            go.SetActive(true);
            sim.ambulance = ambulance;
            Tag(crush, "red");
            crush.requiresAmbulance = true;

            // A red victim gets the red tent's seat, then the ambulance's left seat, and keeps it.
            Assert.Same(redSeat, sim.GetAvailableSeat(Location.TRIAGE, crush));
            Assert.Same(left, sim.GetAvailableSeat(Location.AMBULANCE, crush));
            Assert.Same(left, sim.GetAvailableSeat(Location.AMBULANCE, crush));
            left.Sit(crush);
            int tripsBefore = SimulationInstance.totalAmbulanceTrips;
            sim.SendAmbulance();
            EngineLoop.Run(2);

            Assert.True(ambulance.Busy);
            var trip = Assert.Single(ambulance.trips);
            Assert.Equal(1, trip.tripNumber);
            Assert.Same(crush, trip.victim1);
            Assert.Same(trip, crush.trip);
            Assert.False(left.Occupied);
            Assert.Equal(tripsBefore + 1, SimulationInstance.totalAmbulanceTrips);
            Assert.True(crush.ExitSceneTime >= 0);
            Assert.Equal(1, sim.userVictimPriorityOrder[crush]);
            Assert.Null(sim.GetAvailableSeat(Location.AMBULANCE, crush));

            sim.SendAmbulance();
            EngineLoop.Run(1);
            Assert.Contains(board.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.StartsWith("The ambulance is gone!"));
            EngineLoop.Run(60 * 11);
            Assert.Single(ambulance.trips);
            Assert.DoesNotContain(board.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.StartsWith("The ambulance is gone!"));
            Assert.True(ambulance.Busy);
            ambulance.OnReturned();
            Assert.False(ambulance.Busy);
        }

        static EMT MakeEmt()
        {
            var go = Inactive("EMT");
            go.AddComponent<PhotonView>().ViewID = 948;
            go.AddComponent<UnityEngine.AI.NavMeshAgent>();
            var navigator = go.AddComponent<AINavigator>();
            Set(navigator, "destinationFollow", new GameObject("EMT Destination").AddComponent<CW.Common.CwFollow>());
            go.AddComponent<AINavigatorNetworked>();
            var emt = go.AddComponent<EMT>();
            emt.wheelChair = Child<Transform>(go, "Wheelchair").gameObject;
            Child<MeshRenderer>(emt.wheelChair, "Chair").sharedMaterial = new Material((Shader)null);
            emt.stretcher = Child<Transform>(go, "Stretcher").gameObject;
            Child<MeshRenderer>(emt.stretcher, "Bed");
            var body = Child<SkinnedMeshRenderer>(go, "Body");
            body.sharedMaterial = new Material((Shader)null);
            Set(emt, "bodyRenderer", body);
            Set(emt, "animator", go.AddComponent<Animator>());
            Set(emt, "dialogGroup", go.AddComponent<CanvasGroup>());
            Set(emt, "dialogText", Child<TextMeshProUGUI>(go, "Speech"));
            Set(emt, "dialogAudioSource", go.AddComponent<AudioSource>());
            Set(emt, "victimTransportPlace", Seat("Carry", 949));
            return emt;
        }

        [Fact]
        public void AnEmtCarriesATaggedVictimToTheAmbulanceAndRefusesAnUntaggedOne()
        {
            var (crush, sprain) = MakeIncident();
            var sim = SimulationInstance.Instance;
            var waiting = new GameObject("EMT Area").transform;
            waiting.position = new Vector3(-2, 0, 0);
            Set(CallaTixManager.instance, "emtAreaLocation", waiting);
            var left = Seat("Ambulance Left", 944);
            left.transform.position = new Vector3(0, 0, 4);
            sim.ambulanceSeats = new List<VictimPlace> { left, Seat("Ambulance Right", 945) };
            sim.yellowAmbulanceSeat = Seat("Ambulance Yellow", 946);
            sim.ambulance = Inactive("Ambulance").AddComponent<Ambulance>();
            var emt = MakeEmt();
            emt.gameObject.SetActive(true);
            sim.emts.Add(emt);
            crush.transform.position = new Vector3(3, 0, 0);
            sprain.transform.position = new Vector3(3, 0, -2);
            Tag(crush, "red");

            Assert.Same(emt, sim.GetAvailableEMT());
            crush.SetTransporting(true);
            emt.CallForTransport(crush, Location.AMBULANCE);
            Assert.Null(sim.GetAvailableEMT());
            Assert.True(EngineLoop.RunUntil(() => emt.GetState == EMT.State.RETURN_TO_WAITING, 60 * 30));
            Assert.Same(left, crush.CurrentPlace);
            Assert.Equal(Location.AMBULANCE, crush.currentLocation);
            Assert.Equal(new Vector3(0, 0, 4), crush.transform.position);
            Assert.True(EngineLoop.RunUntil(() => !emt.Busy, 60 * 30));
            Assert.Equal(EMT.State.WAITING, emt.GetState);

            // With no tag the EMT only says so: the victim stays where it is.
            emt.CallForTransport(sprain, Location.AMBULANCE);
            Assert.True(EngineLoop.RunUntil(() => emt.GetState == EMT.State.RETURN_TO_WAITING, 60 * 30));
            // Still busy on the walk back, so no other request can cut it short.
            Assert.Null(sim.GetAvailableEMT());
            Assert.Null(sprain.CurrentPlace);
            Assert.Equal(Location.NONE, sprain.currentLocation);
            Assert.False(sim.ambulanceSeats[1].Occupied);
        }

        [Fact]
        public void TeleportingInStartsTheIncidentAndItsClockCountsWholeSeconds()
        {
            MakeIncident();
            var sim = SimulationInstance.Instance;
            Set(CallaTixManager.instance, "simulationInstance", sim);
            int starts = 0;
            var seconds = new List<int>();
            sim.onSimulationStart.AddListener(() => starts++);
            sim.onSecondUpdate.AddListener(seconds.Add);
            EngineLoop.Run(60);
            Assert.Empty(seconds);

            CallaTixManager.instance.OnTeleportToSim();
            EngineLoop.Run(60 * 3 + 1);
            Assert.True(sim.InSimulation);
            Assert.Equal(1, starts);
            Assert.Equal(new[] { 1, 2, 3 }, seconds);
            sim.Pause();
            EngineLoop.Run(60);
            Assert.Equal(3, seconds.Count);
        }
    }
}
