/*
 * Feeds planes into an ARPlaneManager through AddTrackable and checks how
 * VXRL_MixedReality_PlanesManager shows or hides them, with no frame run in between. It also
 * builds two TableHeightManager instances in turn, before and after a scene load, to show that the
 * table height carries over through TableHeightData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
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
            // Floor is the classification to hide, and Table is the only volume classification.
            manager.FloorClassification = PlaneClassification.Floor;
            manager.VolumeClassifications = new List<PlaneClassification> { PlaneClassification.Table };

            // Each plane is added with its pose, classification and size, and the assertions
            // follow at once with no frame in between.
            var floor = planes.AddTrackable(new Pose(Vector3.zero, Quaternion.identity), PlaneClassifications.Floor, new Vector2(4f, 4f));
            var table = planes.AddTrackable(new Pose(new Vector3(1f, 0.75f, 0f), Quaternion.identity), PlaneClassifications.Table, new Vector2(1f, 0.6f));
            var wall = planes.AddTrackable(new Pose(new Vector3(0f, 1.5f, 2f), Quaternion.identity), PlaneClassifications.WallFace, new Vector2(4f, 3f));

            // Only the floor plane is deactivated; the table and the wall stay active.
            Assert.False(floor.gameObject.activeSelf);
            Assert.True(table.gameObject.activeSelf);
            Assert.True(wall.gameObject.activeSelf);
        }
        // Job: the table height in mixed reality (TableHeightManager, TableHeightData): the arrows move the table a step
        // at a time while it is within its limits, and the next scene's table starts at the height kept.
        [Fact]
        public void TheTableMovesInStepsWithinItsLimitsAndKeepsItsHeightIntoTheNextScene()
        {
            // Sets a saved height of 0.9 before any table manager exists.
            new GameObject("Table height").AddComponent<TableHeightData>().savedHeight = 0.9f;
            (TableHeightManager, Transform) Table()
            {
                var go = new GameObject("Table manager");
                // Built inactive so the table, the limits and the step size are set before the
                // manager wakes, and then one frame is run.
                go.SetActive(false);
                var table = new GameObject("Table").transform;
                table.position = new Vector3(1f, 0.7f, 2f);
                var manager = go.AddComponent<TableHeightManager>()
                    .With("tableGroup", table).With("maxHeight", 1f).With("minHeight", 0.6f).With("incrementAmount", 0.05f);
                go.SetActive(true);
                EngineLoop.Run(1);
                return (manager, table);
            }
            var (first, firstTable) = Table();
            // The table starts at the saved 0.9, not at the 0.7 it was placed at.
            Assert.Equal(0.9f, firstTable.position.y, 4);
            int changes = 0;
            first.OnTableHeightChanged += () => changes++;

            // From 0.9 with steps of 0.05, the first two presses reach 0.95 and then 1.0. The
            // third would pass the 1.0 maximum, so it is refused and raises no change event.
            first.OnUp();
            first.OnUp();
            first.OnUp();
            Assert.Equal(1f, firstTable.position.y, 4);
            Assert.Equal(2, changes);
            // One step down leaves the height at 0.95, the height to be kept.
            first.OnDown();

            SceneManager.LoadScene("Lab");
            EngineLoop.Run(1);
            var (_, nextTable) = Table();
            // The table in the new scene starts at 0.95, and its x and z stay as they were placed.
            Assert.Equal(new Vector3(1f, 0.95f, 2f), nextTable.position);
        }
    }
}
