/*
 * Builds an Autohand rig, a LocalPlayerManager pointed at it, a zero-gravity handler with a
 * default and a water profile, and a movement controller fed by hand-made InputActions, then runs
 * them step by step. The water profile's Rigidbody carries the mass and gravity the player's body
 * takes on inside that zone. Its canStroke and useAltMovement flags are expected to switch on the
 * controller's stroking and the manager's alternate movement. Each part is activated only after
 * its references are set.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: zero-g and swimming movement. Outside a zone the default profile leaves the body alone;
    // inside a swimming zone the stick moves the player up to the swim speed limit, and pulling a
    // hand back against the view is a stroke, announced once per pull.
    public class ZeroGravityTests : EngineRun
    {
        [Fact]
        public void SwimmingZoneCapsSpeedAndCountsEachStrokeOnce()
        {
            var rig = new GameObject("Player");
            var player = rig.AddComponent<AutoHandPlayer>();
            player.body = rig.AddComponent<Rigidbody>();
            player.headCamera = new GameObject("Head").AddComponent<Camera>();
            player.trackingContainer = new GameObject("Tracking").transform;
            Hand NewHand(string name)
            {
                var go = new GameObject(name);
                var hand = go.AddComponent<Hand>();
                hand.handFollow = go.AddComponent<HandFollow>();
                return hand;
            }
            player.handLeft = NewHand("Left hand");
            player.handRight = NewHand("Right hand");

            var managerGo = new GameObject("Local player");
            managerGo.SetActive(false);
            var teleport = new GameObject("Teleport source");
            teleport.SetActive(false);
            managerGo.AddComponent<LocalPlayerManager>()
                .With("watchParent", new GameObject("Watch").transform)
                .With("watchSelectionIndicator", new GameObject("Watch indicator").transform)
                .With("teleportSource", teleport.AddComponent<VXRLTeleportSource>())
                .aHPlayer = player;
            managerGo.SetActive(true);

            // Mass 3 and gravity off are the values the player body is expected to take on in the
            // water zone.
            var water = new GameObject("Water profile").AddComponent<Rigidbody>();
            water.mass = 3f;
            water.useGravity = false;
            var zonesGo = new GameObject("Zero-g zones");
            zonesGo.SetActive(false);
            zonesGo.AddComponent<NewZeroGravHandler>().With("profiles", new[]
            {
                new NewZeroGravHandler.Profile { profileRB = new GameObject("Default profile").AddComponent<Rigidbody>() },
                new NewZeroGravHandler.Profile { profileRB = water, canStroke = true, useAltMovement = true }
            });
            zonesGo.SetActive(true);

            var controllerGo = new GameObject("Zero-g movement");
            controllerGo.SetActive(false);
            var controller = controllerGo.AddComponent<PlayerZeroG_MovementController>();
            controller.MoveActivationAction = new InputAction("Grip");
            controller.MoveDeactivationAction = new InputAction("Grip released");
            controller.MoveAxisAction = new InputAction("Stick");
            controller.StrokeEvent = new UnityEvent();
            int strokes = 0;
            controller.StrokeEvent.AddListener(() => strokes++);
            // Stroking starts off; entering the water zone is expected to turn it on.
            controller.ToggleCanStroke(false);
            controllerGo.SetActive(true);
            EngineLoop.Run(1);

            // Grip held, stick forward, body at 10 along z: outside a zone two steps leave that
            // speed untouched.
            controller.MoveActivationAction.Perform();
            controller.MoveAxisAction.Perform(new Vector2(0f, 1f));
            player.body.linearVelocity = new Vector3(0f, 0f, 10f);
            EngineLoop.Run(2);
            Assert.Equal(10f, player.body.linearVelocity.z, 3);

            // Entering zone 1 gives the body mass 3 and no gravity, turns on alternate movement
            // and stroking, and one step later caps the speed from 10 to 4.
            NewZeroGravHandler.Instance.EnterTrigger(1);
            Assert.False(player.body.useGravity);
            Assert.Equal(3f, player.body.mass);
            Assert.True(LocalPlayerManager.GetInstance.UseAltMovement);
            Assert.True(controller.CanStrokeToSpeedUp);
            EngineLoop.Run(1);
            Assert.Equal(4f, player.body.linearVelocity.magnitude, 3);

            // Two pulls back against the view, with a pause between: two strokes.
            var hand = player.handLeft.transform;
            // Each pull moves the left hand back 0.05 per step for 10 steps, 0.5 in all, then
            // rests 3 steps; although every step moves backward, each pull counts once.
            for (int pull = 0; pull < 2; pull++)
            {
                for (int f = 0; f < 10; f++)
                {
                    hand.position += new Vector3(0f, 0f, -0.05f);
                    EngineLoop.Run(1);
                }
                EngineLoop.Run(3);
            }
            Assert.Equal(2, strokes);

            // Letting go of the grip stops the stick's moving and strokes.
            controller.MoveDeactivationAction.Perform();
            hand.position += new Vector3(0f, 0f, -0.05f);
            EngineLoop.Run(1);
            Assert.Equal(2, strokes);
        }
    }
}
