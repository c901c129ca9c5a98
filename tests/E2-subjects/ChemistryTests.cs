/*
 * Checks electrons moving over the lattice and the readings of the weighing scale. Lattice builds
 * a LatticeManager with 3 points a side, spaced 1 apart, around a centre, so each axis has points
 * at centre − 1, centre and centre + 1. Electron attaches an ElectronMovement to a lattice with no
 * oscillation. Steps and OnALatticeLine turn a position into grid steps and check it lies on a
 * line between points. The scale test reads the shown weight as it changes over frames.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: electrons wander along the lattice's lines, pushed apart by their neighbours; the scale
    // shows the weight of what lies on it.
    public class ChemistryTests : EngineRun
    {
        /// <summary>
        /// Position, grid size and spacing are set while the object is inactive, so they are in
        /// place before it activates.
        /// </summary>
        static LatticeManager Lattice(Vector3 centre)
        {
            var go = new GameObject("Lattice");
            go.SetActive(false);
            var lattice = go.AddComponent<LatticeManager>();
            go.transform.position = centre;
            lattice.gridSize = 3;
            lattice.gridSpacing = 1f;
            go.SetActive(true);
            return lattice;
        }

        static ElectronMovement Electron(LatticeManager lattice, Vector3 at)
        {
            var electron = new GameObject("Electron").AddComponent<ElectronMovement>().With("latticeManager", lattice);
            // With no oscillation, the line check below can require positions within 0.001 of
            // whole grid steps.
            electron.oscillationAmplitude = 0f;
            electron.transform.position = at;
            return electron;
        }

        // Grid steps from the lattice's corner, for a lattice centred at `centre` with 3 points a side.
        static Vector3 Steps(Vector3 p, Vector3 centre) => p - (centre - Vector3.one);

        /// <summary>
        /// A point lies on a lattice line when at least two of its three step coordinates are whole
        /// numbers; any coordinate outside -0.1..2.1, meaning off the cube, fails the test.
        /// </summary>
        static bool OnALatticeLine(Vector3 steps)
        {
            int onGrid = 0;
            foreach (var c in new[] { steps.x, steps.y, steps.z })
            {
                Assert.InRange(c, -0.1f, 2.1f);
                if (Mathf.Abs(c - Mathf.Round(c)) < 0.001f) onGrid++;
            }
            return onGrid >= 2;
        }

        [Fact]
        public void ElectronsMoveAlongTheLatticeLines()
        {
            var centre = new Vector3(10f, 0f, 0f);
            var lattice = Lattice(centre);
            var electrons = new[] { Electron(lattice, new Vector3(9.2f, -0.9f, 1.3f)), Electron(lattice, new Vector3(11f, 1f, 1f)) };
            EngineLoop.Run(1);
            // The first electron starts at (9.2, -0.9, 1.3) and is expected to snap to the nearest
            // point (9, -1, 1) after one frame.
            Assert.Equal(new Vector3(9f, -1f, 1f), electrons[0].transform.position);
            new GameObject("Manager").AddComponent<ElectronMovementManager>().With("electrons", electrons);

            var start = electrons[0].transform.position;
            // Over 180 frames, both electrons must stay on a lattice line every frame, and the
            // first must end up somewhere other than its start.
            for (int frame = 0; frame < 180; frame++)
            {
                EngineLoop.Run(1);
                foreach (var e in electrons) Assert.True(OnALatticeLine(Steps(e.transform.position, centre)), e.transform.position.ToString());
            }
            Assert.NotEqual(start, electrons[0].transform.position);
        }

        [Fact]
        public void MovingTheLatticeCarriesItsElectrons()
        {
            var lattice = Lattice(Vector3.zero);
            var electron = Electron(lattice, new Vector3(-1f, -1f, -1f));
            // Zero speed and variation keep the electron still, so only the lattice's move can
            // change its position.
            electron.baseSpeed = 0f;
            electron.speedVariation = 0f;
            EngineLoop.Run(1);

            lattice.transform.position = new Vector3(0f, 5f, 0f);
            EngineLoop.Run(1);

            // The lattice moved 5 up, so the corner electron at (-1, -1, -1) is expected at (-1,
            // 4, -1).
            Assert.Equal(new Vector3(-1f, 4f, -1f), electron.transform.position);
        }

        [Fact]
        public void NearestPointIsClampedToTheCubeAndCornersHaveThreeWaysOut()
        {
            var lattice = Lattice(Vector3.zero);

            // With the centre at the origin, the points run from -1 to 1. (7, -3, 0.4) rounds and
            // clamps to (1, -1, 0).
            Assert.Equal(new Vector3(1f, -1f, 0f), lattice.GetNearestLatticePoint(new Vector3(7f, -3f, 0.4f)));
            // A corner has three directions that stay in the cube; the centre has all six.
            Assert.Equal(3, lattice.GetValidDirections(new Vector3(-1f, -1f, -1f)).Length);
            Assert.Equal(6, lattice.GetValidDirections(Vector3.zero).Length);
            // 0.02 from a point counts as an intersection; 0.5, halfway between points, does not.
            Assert.True(lattice.IsAtIntersection(new Vector3(0.02f, 1f, -1f)));
            Assert.False(lattice.IsAtIntersection(new Vector3(0.5f, 1f, -1f)));
        }

        [Fact]
        public void ScaleShowsTheWeightOfWhatLiesOnIt()
        {
            var scale = new GameObject("Scale").AddComponent<WeighingScale>();
            var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            scale.With("weightText", text);
            var flask = new GameObject("Flask").AddComponent<Rigidbody>();
            flask.mass = 20f;
            var beaker = new GameObject("Beaker").AddComponent<Rigidbody>();
            beaker.mass = 4f;

            scale.EnterScale(flask);
            EngineLoop.Run(1);
            // A 20 mass reads 5.0 after one frame and 11.6 after three, so the reading rises over
            // frames rather than jumping to the full mass.
            Assert.Equal("5.0", text.text);
            EngineLoop.Run(2);
            Assert.Equal("11.6", text.text);

            // The beaker goes on and the flask comes off. After 120 frames the reading is expected
            // to show the beaker's 4.0 alone.
            scale.EnterScale(beaker);
            scale.ExitScale(flask);
            EngineLoop.Run(120);
            Assert.Equal("4.0", text.text);
        }
    }
}
