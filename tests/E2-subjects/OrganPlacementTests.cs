/*
 * Checks, through an offline Photon room, that organs dropped on networked place points are judged
 * per spot. Organ and Spot build the pieces. Spot wires each place point's local place event to
 * its OrganPlacementCheck. Every spot shares one organ list and one completion event, so
 * completion is counted across the whole board. The test places a wrong organ, removes it, then
 * places both right ones, stepping the engine a frame after each move so the checks can run before
 * the asserts.
 */
using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: placing organs on the body schematic. A spot takes only its own organ as correct, keeps
    // the first correct one, and the lesson completes once every organ is in place.
    public class OrganPlacementTests : EngineRun
    {
        /// <summary>
        /// Each networked object takes the next view ID from here, so IDs stay distinct within the
        /// class, starting at 21.
        /// </summary>
        static int viewId = 20;

        /// <summary>
        /// An organ card is a grabbable, networked object whose OrganCardData holds the organ it
        /// represents and its isPlaced flag.
        /// </summary>
        static GameObject Organ(string name, OrganData data)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            go.AddComponent<Grabbable>();
            go.AddComponent<OrganCardData>().data = data;
            return go;
        }

        static (PlacePointNetworked, OrganPlacementCheck) Spot(string name, OrganData data, GameObject[] organs, AudioSource sound, UnityEvent complete)
        {
            var go = new GameObject(name);
            // The object stays inactive until every field is set, so the components only start
            // once the check already has its organs, data, sound and event.
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            var point = go.AddComponent<PlacePointNetworked>();
            var check = go.AddComponent<OrganPlacementCheck>();
            check.organs = new System.Collections.Generic.List<GameObject>(organs);
            check.organData = data;
            check.correctOrganSound = sound;
            check.complete = complete;
            point.OnPlaceLocal = new UnityEvent();
            // Listeners run in the order they were added, so the all-placed check sees the organ
            // just entered.
            point.OnPlaceLocal.AddListener(check.EnterOrgan);
            point.OnPlaceLocal.AddListener(check.CheckAllOrgansPlaced);
            go.SetActive(true);
            return (point, check);
        }

        [Fact]
        public void OnlyTheRightOrganCountsAndAllPlacedCompletesTheLesson()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Lab Report").AddComponent<LabReport>();
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var heartData = ScriptableObject.CreateInstance<OrganData>();
            var liverData = ScriptableObject.CreateInstance<OrganData>();
            var heart = Organ("Heart", heartData);
            var liver = Organ("Liver", liverData);
            var organs = new[] { heart, liver };
            var sound = new GameObject("Correct").AddComponent<AudioSource>();
            int completed = 0;
            var complete = new UnityEvent();
            complete.AddListener(() => completed++);
            var (heartSpot, _) = Spot("Heart spot", heartData, organs, sound, complete);
            var (liverSpot, _) = Spot("Liver spot", liverData, organs, sound, complete);
            // Two frames let the room objects and both spots finish starting before anything is
            // placed.
            EngineLoop.Run(2);

            // The liver on the heart's spot is not counted.
            heartSpot.Place(liver.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.False(liver.GetComponent<OrganCardData>().isPlaced);
            // Removing the wrong organ frees the heart spot for the next placement.
            heartSpot.Remove();

            heartSpot.Place(heart.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.True(heart.GetComponent<OrganCardData>().isPlaced);
            // One organ of two is in place, so the shared completion event must not have fired
            // yet.
            Assert.Equal(0, completed);

            liverSpot.Place(liver.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.True(liver.GetComponent<OrganCardData>().isPlaced);
            // The liver completes the set, and the event fires exactly once even though each spot
            // runs its own check.
            Assert.Equal(1, completed);
        }
    }
}
