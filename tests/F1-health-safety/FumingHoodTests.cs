/*
 * Drives the fuming hood through one session and checks that each start-button press reports only
 * the first thing that is not ready. The hood's fields are filled by name with two place points, a
 * container, a hot plate and three audio sources. Every hood callback adds a message to one list,
 * and the last assertion compares the whole list, so it checks both which messages fire and their
 * order. Door moves get a set number of engine steps between presses.
 */
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The super glue fuming hood: its start button tells the trainee the first thing missing, in
    // order: evidence inside, the glass door shut (it slides open and shut on its button, but not
    // while the container inside is open), then a hot plate that is cooking glue.
    public class FumingHoodTests : HealthSafetyRun
    {
        /// <summary>
        /// The presses follow the order evidence, door, container, hot plate, so each press made
        /// after a fix reports the next missing item.
        /// </summary>
        [Fact]
        public void TheStartButtonNamesTheFirstThingMissing()
        {
            Room();
            // The hood stays inactive until every field below is set, then is activated so its
            // startup runs with them in place.
            var go = Inactive("Fuming Hood");
            go.AddComponent<PhotonView>().ViewID = 990;
            var hood = go.AddComponent<FumingHood>();
            var door = new GameObject("Glass Door");
            var open = new GameObject("Door Open").transform;
            open.position = new Vector3(0, 1, 0);
            Set(hood, "door", door);
            Set(hood, "doorClosedDestination", new GameObject("Door Closed").transform);
            Set(hood, "doorOpenDestination", open);
            var points = new List<PlacePointNetworked>();
            // Each place point is named after the hood field it fills, and points[0] is the
            // evidence point.
            foreach (var name in new[] { "evidencePlacepoint", "flaskPlacepoint" })
            {
                var pointGo = Inactive(name, go.transform);
                pointGo.AddComponent<PhotonView>();
                points.Add(pointGo.AddComponent<PlacePointNetworked>());
                Set(hood, name, points[points.Count - 1]);
            }
            hood.fumingHoodContainer = Inactive("Container").AddComponent<FumingHoodContainer>();
            hood.hotPlate = Inactive("Hot Plate").AddComponent<ForensicsHotPlate>();
            foreach (var audio in new[] { "ventilatorAudioSource", "windowOpenAudioSource", "windowCloseAudioSource" })
                Set(hood, audio, go.AddComponent<AudioSource>());
            var told = new List<string>();
            hood.onDoorOpen = () => told.Add("door opened");
            hood.onDoorClose = () => told.Add("door closed");
            hood.onEvidencePlace = () => told.Add("evidence in");
            hood.onNoEvidencePlaced = () => told.Add("no evidence");
            hood.onDoorNotClosed = () => told.Add("door not closed");
            hood.onContainerDoorNotClosed = () => told.Add("container open");
            hood.onHotPlateNotReady = () => told.Add("hot plate not ready");
            go.SetActive(true);
            EngineLoop.Run(1);

            hood.PushStartExperimentButton();
            var can = new GameObject("Soda Can");
            can.AddComponent<PhotonView>().ViewID = 991;
            can.AddComponent<Rigidbody>();
            can.AddComponent<ForensicsPhysicalEvidence>();
            // Invoking OnPlace with the can's Grabbable reports the evidence and adds a
            // RotateTransform to the can.
            points[0].OnPlace.Invoke(points[0], can.AddComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.NotNull(can.GetComponent<RotateTransform>());

            // Two presses in one step still open the door only once: one "door opened" is
            // recorded, and after 130 steps the door sits at the open destination.
            hood.PressDoorButton();
            hood.PressDoorButton();
            EngineLoop.Run(60 * 2 + 10);
            Assert.True(hood.isDoorOpen);
            Assert.Equal(open.position, door.transform.position);
            hood.PushStartExperimentButton();
            // While the container is open, a press reports it and the door does not move; after
            // the container shuts, the next press closes the door.
            hood.fumingHoodContainer.IsDoorOpen = true;
            hood.PressDoorButton();
            hood.fumingHoodContainer.IsDoorOpen = false;
            hood.PressDoorButton();
            EngineLoop.Run(60 * 2);
            Assert.True(hood.isDoorClosed);
            // The evidence is in and the door is shut, so only the idle hot plate remains and the
            // hood stays off.
            hood.PushStartExperimentButton();
            Assert.False(hood.isTurnedOn);
            Assert.Equal(new[] { "no evidence", "evidence in", "door opened", "door not closed", "container open", "door closed", "hot plate not ready" }, told);
        }
    }
}
