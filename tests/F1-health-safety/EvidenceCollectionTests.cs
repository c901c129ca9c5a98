using System.Collections.Generic;
using Autohand;
using Forensics.ForensicsEvidence;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The crime scene's evidence box: a bagged item dropped in from the hand scores 25 points and
    // fills the next slot, a flagged item counts once, and the lab table then lays out what the
    // box holds.
    public class EvidenceCollectionTests : HealthSafetyRun
    {
        ForensicsEvidenceBox box;
        TextMeshProUGUI count;
        Transform[] slots;

        static ForensicsPhysicalEvidence Evidence(string name, int viewId)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>().ViewID = viewId;
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            return go.AddComponent<ForensicsPhysicalEvidence>();
        }

        void MakeBox(List<ForensicsPhysicalEvidence> inRoom, List<FlaggableEvidence> flags)
        {
            Room();
            Report();
            var bagPrefab = Inactive("Bag Placeholder");
            bagPrefab.AddComponent<PhotonView>();
            var go = Inactive("Evidence Box");
            go.AddComponent<PhotonView>().ViewID = 910;
            box = go.AddComponent<ForensicsEvidenceBox>();
            Set(box, "registersAllBoxPrefabs", true);
            Set(box, "brownPaperBagPrefab", bagPrefab);
            Set(box, "evidenceFlagPrefab", bagPrefab);
            count = Child<TextMeshProUGUI>(go, "Count");
            Set(box, "evidenceCountText", count);
            Set(box, "positiveFeedbackText", Child<TextMeshProUGUI>(go, "Well Done"));
            Set(box, "pointsTextGameObject", Child<TextMeshProUGUI>(go, "Points").gameObject);
            Set(box, "addToBoxParticle", Child<ParticleSystem>(go, "Sparkle"));
            Set(box, "placeEvidenceAudioSource", go.AddComponent<AudioSource>());
            Set(box, "positiveFeedbackAudioSource", go.AddComponent<AudioSource>());
            Set(box, "trigger", Child<TriggerDelegateObject>(go, "Opening"));
            Set(box, "correctRingColor", Color.green);
            slots = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                slots[i] = Child<Transform>(go, "Slot " + i);
                Child<Image>(slots[i].gameObject, "Ring");
            }
            Set(box, "evidenceContainerSpawnPoints", slots);
            box.physicalEvidenceInRoom = inRoom;
            Set(box, "flaggableEvidenceInRoom", flags);
            go.SetActive(true);
            EngineLoop.Run(1);
        }

        [Fact]
        public void ABaggedItemDroppedInScoresAndTheLabTableLaysItOut()
        {
            var knife = Evidence("Knife", 920);
            var phone = Evidence("Phone", 921);
            MakeBox(new List<ForensicsPhysicalEvidence> { knife, phone }, new List<FlaggableEvidence>());
            Assert.Equal("0/2", count.text);

            var bagGo = new GameObject("Evidence Bag");
            bagGo.AddComponent<PhotonView>().ViewID = 922;
            bagGo.AddComponent<Rigidbody>();
            var grab = bagGo.AddComponent<Grabbable>();
            var bagCollider = bagGo.AddComponent<BoxCollider>();
            var bag = bagGo.AddComponent<ForensicsCollectionContainer>();
            bag.containerType = ForensicsCollectionContainerType.EvidenceBag;
            EngineLoop.Run(1);
            bag.SetStachedEvidence(knife);
            bag.containsDesiredEvidence = true;
            MakeHand().TryGrab(grab);

            box.GetComponentInChildren<TriggerDelegateObject>().SendMessage("OnTriggerEnter", bagCollider);
            EngineLoop.Run(1);
            Assert.False(grab.IsHeld());
            Assert.Equal(25, LabReport.Instance.SessionPointsTotal);
            Assert.Equal("1/2", count.text);
            Assert.Equal(new ForensicEvidence[] { knife }, box.evidenceInBox);
            Assert.Equal(Color.green, slots[0].GetComponentInChildren<Image>().color);
            Assert.Equal(2, slots[0].childCount);
            Assert.Equal(1, slots[1].childCount);

            // In the lab the box's evidence is laid on the table, spinning until picked up.
            var table = Child<LabEvidenceSpawnTable>(new GameObject("Lab Table"), "Table");
            table.gameObject.AddComponent<PhotonView>().ViewID = 923;
            var spot = Child<Transform>(table.gameObject, "Spot");
            spot.position = new Vector3(1, 1, 0);
            Set(table, "respectiveEvidenceBox", box);
            Set(table, "spawnPoints", new[] { spot, spot });
            var lab = Inactive("Lab Manager");
            lab.AddComponent<PhotonView>().ViewID = 924;
            Set(lab.AddComponent<ForensicsLabManager>(), "spawnTables", new[] { table });
            lab.SetActive(true);
            EngineLoop.Run(1);
            Assert.Equal(spot.position, knife.transform.position);
            Assert.True(knife.gameObject.activeSelf);
            Assert.NotNull(knife.GetComponent<RotateTransform>());
            Assert.True(knife.GetComponent<Rigidbody>().isKinematic);
        }

        [Fact]
        public void AFlaggedItemIsCountedOnce()
        {
            var flags = new List<FlaggableEvidence>();
            var points = new List<PlacePointNetworked>();
            for (int i = 0; i < 2; i++)
            {
                var go = Inactive("Blood Stain " + i);
                var flag = go.AddComponent<FlaggableEvidence>();
                var pointGo = Inactive("Marker Point", go.transform);
                pointGo.AddComponent<PhotonView>();
                points.Add(pointGo.AddComponent<PlacePointNetworked>());
                Set(flag, "placePointNetworked", points[i]);
                Set(flag, "placeOffset", Child<Transform>(go, "Marker Spot"));
                go.SetActive(true);
                flags.Add(flag);
            }
            MakeBox(new List<ForensicsPhysicalEvidence>(), flags);
            var stain = flags[0];

            var marker = new GameObject("Evidence Marker").AddComponent<Grabbable>();
            stain.transform.position = new Vector3(2, 0, 0);
            points[0].OnPlace.Invoke(points[0], marker);
            EngineLoop.Run(1);
            Assert.Equal(new Vector3(2, 0, 0), marker.transform.position);
            Assert.Equal("1/2", count.text);
            Assert.Equal(2, slots[0].childCount);

            points[0].OnPlace.Invoke(points[0], marker);
            EngineLoop.Run(1);
            Assert.Equal("1/2", count.text);
            Assert.Equal(new ForensicEvidence[] { stain }, box.placedEvidence);
            Assert.Equal(1, slots[1].childCount);
            Assert.Equal(0, LabReport.Instance.SessionPointsTotal);
        }

        // The crime scene's inventory hint: a headset found before the hint's first frame still
        // shows the line that points at the controller.
        [Fact]
        public void AHeadsetFoundBeforeTheHintsFirstFrameKeepsItsIndicatorLine()
        {
            var detector = new GameObject("Platform Detector").AddComponent<UniversalPlatformDetector>();
            var go = Inactive("Inventory Hint");
            var hint = go.AddComponent<MainForensicsPlatformEvents>();
            Set(hint, "openInventoryText", Child<TextMeshProUGUI>(go, "Open Inventory"));
            Set(hint, "controlDemonstrationImage", Child<Image>(go, "Control"));
            var line = Child<Transform>(go, "Indicator Line").gameObject;
            Set(hint, "indicatorLine", line);
            Set(hint, "platformDetector", detector);
            go.SetActive(true);

            detector.GenericPCVRDetector.Invoke();
            EngineLoop.Run(1);
            Assert.True(line.activeSelf);
            Assert.Equal("Press <color=red>Y</color> to open your inventory", Get<TextMeshProUGUI>(hint, "openInventoryText").text);
        }
    }
}
