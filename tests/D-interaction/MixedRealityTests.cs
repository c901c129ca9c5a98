using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: the room's planes in mixed reality; the floor plane found by the headset is hidden (VXRL_MixedReality_PlanesManager).
    public class MixedRealityTests : EngineRun
    {
        [Fact]
        public void TheFloorPlaneIsHiddenAndTheOtherPlanesStay()
        {
            var session = new GameObject("AR session");
            var planes = session.AddComponent<ARPlaneManager>();
            var manager = session.AddComponent<VXRL_MixedReality_PlanesManager>();
            manager.FloorClassification = PlaneClassification.Floor;
            manager.VolumeClassifications = new List<PlaneClassification> { PlaneClassification.Table };

            var floor = planes.AddTrackable(new Pose(Vector3.zero, Quaternion.identity), PlaneClassifications.Floor, new Vector2(4f, 4f));
            var table = planes.AddTrackable(new Pose(new Vector3(1f, 0.75f, 0f), Quaternion.identity), PlaneClassifications.Table, new Vector2(1f, 0.6f));
            var wall = planes.AddTrackable(new Pose(new Vector3(0f, 1.5f, 2f), Quaternion.identity), PlaneClassifications.WallFace, new Vector2(4f, 3f));

            Assert.False(floor.gameObject.activeSelf);
            Assert.True(table.gameObject.activeSelf);
            Assert.True(wall.gameObject.activeSelf);
        }
    }
}
