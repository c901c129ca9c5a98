/*
 * Exercises the local rig's movement features: portal teleport behind a fade, sitting down and
 * standing up, and elbow bend goals under full-body tracking. The constructor completes the rig
 * inherited from LocalRig. It puts the avatar controller and a body place target on the local
 * player manager, gives each hand a Rigidbody and a HandFollow, adds an AutohandTeleporter to the
 * manager and hands a fade panel to a ColorFilter_Controller. The tests then send physics
 * messages, step frames through EngineLoop and read back the player's pose and the state of the
 * panel, colliders and constraints.
 */
using Autohand;
using RootMotion.FinalIK;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // The local rig with its teleporter (hands with bodies and follow parts) and the fade panel in front of the eyes.
    public class SeatPortalTests : LocalRig
    {
        readonly AutohandTeleporter teleporter;
        readonly Renderer fadePanel;

        public SeatPortalTests()
        {
            var manager = LocalPlayerManager.GetInstance;
            manager.avatarController = avatar;
            avatar.BodyPlaceTarget = new GameObject("Body place").AddComponent<VXRLSitTriggerBodyPlaceTarget>();
            foreach (var hand in new[] { manager.aHPlayer.handLeft, manager.aHPlayer.handRight })
            {
                hand.body = hand.gameObject.AddComponent<Rigidbody>();
                hand.handFollow = hand.gameObject.AddComponent<HandFollow>();
            }
            teleporter = manager.gameObject.AddComponent<AutohandTeleporter>();
            var filters = new GameObject("Eye panels");
            // The holder stays inactive while the controller is added and its fadePanel set, so
            // the controller's Awake and OnEnable only run once the panel is in place.
            filters.SetActive(false);
            fadePanel = new GameObject("Fade panel").AddComponent<MeshRenderer>();
            fadePanel.sharedMaterial = new Material((Shader)null);
            filters.AddComponent<ColorFilter_Controller>().With("fadePanel", fadePanel);
            filters.SetActive(true);
        }

        /// <summary>
        /// Returns a new component whose transform is parented under a fresh holder object named
        /// after it plus " holder"; the portal's particle and text fields get components built this
        /// way.
        /// </summary>
        static T Child<T>(string name) where T : Component
        {
            var child = new GameObject(name).AddComponent<T>();
            child.transform.SetParent(new GameObject(name + " holder").transform, false);
            return child;
        }

        // Job: walking into a portal (VXRLTelePortal) jumps the player to its destination behind a black fade
        // (VXRLPlayerColorFilter); only the player layer sets it off.
        [Fact]
        public void ThePlayerWalkingIntoThePortalLandsOnItsDestinationBehindAFade()
        {
            var portal = new GameObject("Portal").AddComponent<VXRLTelePortal>()
                .With("raycastTPCollider", new GameObject("Raycast box").AddComponent<BoxCollider>())
                .With("innerMesh", new GameObject("Inner mesh").AddComponent<MeshRenderer>())
                .With("borderParticle", Child<Transform>("Particles")).With("billboard", new GameObject("Billboard").AddComponent<Billboard>())
                .With("basePodium", new GameObject("Base")).With("glassAroundBase", new GameObject("Glass"))
                .With("destinationUI", Child<TextMeshProUGUI>("Destination")).With("coveringUI", Child<TextMeshProUGUI>("Covering"))
                .With("defaultDestination", new GameObject("Default").transform);
            var destination = new GameObject("Hall").transform;
            destination.SetPositionAndRotation(new Vector3(10f, 0f, -4f), Quaternion.Euler(0f, 180f, 0f));
            portal.SetCustomDestination(destination);
            var player = LocalPlayerManager.GetInstance.aHPlayer;
            var body = player.gameObject.AddComponent<CapsuleCollider>();
            var hand = new GameObject("Held cup").AddComponent<BoxCollider>();
            EngineLoop.Run(2);

            // The held cup's collider is on the default layer, so entering the portal with it must
            // not start a teleport.
            portal.gameObject.SendMessage("OnTriggerEnter", hand);
            EngineLoop.Run(1);
            Assert.False(teleporter.CurrentlyTeleporting);

            // Only after the body's collider is moved to layer 26 does the same message start the
            // jump.
            body.gameObject.layer = 26;
            // On the frame loop, as the engine calls it, so that the teleport's awaits come back there.
            EngineLoop.Post(() => portal.gameObject.SendMessage("OnTriggerEnter", body));
            EngineLoop.Run(15);
            Assert.True(teleporter.CurrentlyTeleporting);
            Assert.True(fadePanel.gameObject.activeSelf);
            // Fifteen frames in, the jump is still running and the panel is shown and almost
            // opaque, with alpha between 0.9 and 1.
            Assert.InRange(fadePanel.material.color.a, 0.9f, 1f);
            // The teleport must finish within 120 frames; afterwards the player stands exactly on
            // the destination at yaw 180, the panel is hidden and the manager no longer reports
            // the player frozen.
            Assert.True(EngineLoop.RunUntil(() => !teleporter.CurrentlyTeleporting, 120));
            EngineLoop.Run(1);

            Assert.Equal(destination.position, player.transform.position);
            Assert.Equal(180f, player.transform.eulerAngles.y, 3);
            Assert.False(fadePanel.gameObject.activeSelf);
            Assert.False(LocalPlayerManager.GetInstance.IsFrozen);
        }

        // Job: sitting (VXRLSitTrigger, PlayerSit): the player is teleported onto a free seat and sits, the seat's
        // highlight goes off and its floor comes on; once the player is no longer inside the seat's leave box
        // (the stand-in physics finds no overlap) the player stands up and the seat is free again.
        [Fact]
        public void APlayerSitsOnAFreeSeatAndStandsUpOnLeavingIt()
        {
            var seat = new GameObject("Chair");
            // The chair stays inactive until all of its parts and the avatar's IKSwapper are
            // wired, so their start-up code sees every field set.
            seat.SetActive(false);
            seat.transform.position = new Vector3(3f, 0.4f, 2f);
            var highlight = new GameObject("Highlight").AddComponent<BoxCollider>();
            var leave = new GameObject("Leave").AddComponent<BoxCollider>();
            leave.size = new Vector3(1f, 1.2f, 1f);
            var walls = new GameObject("Walls");
            var trigger = seat.AddComponent<VXRLSitTrigger>()
                .With("highlightingTrigger", highlight.transform).With("leavingTrigger", leave.transform)
                .With("exitingWallsTransform", walls.transform);
            // With blockBack set, the seat builds exactly one wall collider on the walls object,
            // which the test expects centred at (0, 0, -0.5).
            trigger.exitingWalls.blockBack = true;
            int entered = 0, exited = 0;
            trigger.onEnterSeat.AddListener(() => entered++);
            trigger.onExitSeat.AddListener(() => exited++);
            var sit = LocalPlayerManager.GetInstance.gameObject.AddComponent<PlayerSit>();
            var uma = avatar.umaAvatar.gameObject;
            var sittingConstraint = new GameObject("Sitting constraint").AddComponent<MatchPlayerRotation>();
            uma.AddComponent<IKSwapper>().With("vrikComponent", uma.AddComponent<VRIK>()).With("animator", uma.AddComponent<Animator>())
                .With("sittingParentConstraint", sittingConstraint);
            seat.SetActive(true);
            EngineLoop.Run(1);

            // Posted to the frame loop like the portal's trigger; one frame later the seat is
            // taken, the highlight is off, the leave box's floor is on and the sitting constraint
            // is enabled.
            EngineLoop.Post(trigger.StartSitting);
            EngineLoop.Run(1);
            Assert.Same(trigger, sit.CurrentSeat);
            Assert.True(LocalPlayerManager.GetInstance.Sitting);
            Assert.False(highlight.enabled);
            // The floor is the second BoxCollider on the leave object, the one the seat adds
            // beside the leave box itself.
            var floor = leave.GetComponents<BoxCollider>()[1];
            Assert.True(floor.enabled);
            var wall = Assert.Single(walls.GetComponents<BoxCollider>());
            Assert.True(wall.enabled);
            Assert.Equal(new Vector3(0f, 0f, -0.5f), wall.center);
            Assert.True(sittingConstraint.enabled);
            // onEnterSeat may fire later than the seating itself, so the test waits up to 60
            // frames for it.
            Assert.True(EngineLoop.RunUntil(() => entered == 1, 60));

            // Standing up must happen within 120 frames, after which every part that sitting
            // turned on is off again and the highlight is back.
            Assert.True(EngineLoop.RunUntil(() => sit.CurrentSeat == null, 120));
            Assert.False(LocalPlayerManager.GetInstance.Sitting);
            Assert.True(highlight.enabled);
            Assert.False(floor.enabled);
            Assert.False(wall.enabled);
            Assert.False(sittingConstraint.enabled);
            // After standing, the player's position equals the seat's own position, (3, 0.4, 2).
            Assert.Equal(seat.transform.position, LocalPlayerManager.GetInstance.aHPlayer.transform.position);
            Assert.Equal(1, exited);
        }

        // Job: full-body tracking (AvatarVRIKController): in full body each elbow's bend goal sits beside its hand, on
        // the side the shoulder bends to, and turns with the hand's twist, eased and held within the elbow's range.
        [Fact]
        public void InFullBodyTheElbowGoalsFollowTheHandsTwistWithinTheirRange()
        {
            var vrik = avatar.umaAvatar.gameObject.AddComponent<VRIK>();
            // Places a bone at height 1.5 on the x axis; each shoulder and upper arm share one
            // bone at x = ±0.2, and each hand starts 0.5 in front of its shoulder.
            Transform Bone(string name, float x) { var t = new GameObject(name).transform; t.position = new Vector3(x, 1.5f, 0f); return t; }
            vrik.references.leftShoulder = vrik.references.leftUpperArm = Bone("Left shoulder", -0.2f);
            vrik.references.rightShoulder = vrik.references.rightUpperArm = Bone("Right shoulder", 0.2f);
            vrik.solver.leftArm.bendGoal = new GameObject("Left elbow goal").transform;
            vrik.solver.rightArm.bendGoal = new GameObject("Right elbow goal").transform;
            avatar.leftHand = Bone("hand_l", -0.2f);
            avatar.rightHand = Bone("hand_r", 0.2f);
            avatar.leftHand.position += Vector3.forward * 0.5f;
            avatar.rightHand.position += Vector3.forward * 0.5f;
            avatar.gameObject.AddComponent<AvatarVRIKController>();

            EngineLoop.Run(1);
            // With no twist each goal sits one metre outward from its hand at hand height: -0.2 -
            // 1 = -1.2 on the left and 0.2 + 1 = 1.2 on the right.
            Assert.Equal(new Vector3(-1.2f, 1.5f, 0.5f), vrik.solver.leftArm.bendGoal.position);
            Assert.Equal(new Vector3(1.2f, 1.5f, 0.5f), vrik.solver.rightArm.bendGoal.position);

            avatar.leftHand.rotation = Quaternion.Euler(0f, 0f, -60f);
            avatar.rightHand.rotation = Quaternion.Euler(0f, 0f, -60f);
            EngineLoop.Run(1);
            // Both hands are rolled -60 degrees about z; after one frame the left goal has turned
            // only 5 degrees on its one-metre circle, so x = -0.2 - cos 5°.
            Assert.Equal(-0.2f - Mathf.Cos(5f * Mathf.Deg2Rad), vrik.solver.leftArm.bendGoal.position.x, 4);
            EngineLoop.Run(60);
            Vector3 left = vrik.solver.leftArm.bendGoal.position - avatar.leftHand.position;
            Vector3 right = vrik.solver.rightArm.bendGoal.position - avatar.rightHand.position;
            // After 60 more frames the left goal has reached the full twist, offset (-cos 60°, sin
            // 60°) = (-0.5, 0.866), while the same roll turns the right goal downward and it stops
            // 5 degrees below level, offset (cos 5°, -sin 5°).
            Assert.Equal(-0.5f, left.x, 4);
            Assert.Equal(0.866f, left.y, 3);
            Assert.Equal(Mathf.Cos(5f * Mathf.Deg2Rad), right.x, 4);
            Assert.Equal(-Mathf.Sin(5f * Mathf.Deg2Rad), right.y, 4);
        }
    }
}
