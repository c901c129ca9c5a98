/*
 * Drives RPMRigTeleport through its press and release input actions and checks where the rig's
 * body ends up. Rig builds an inactive rig whose component fields are filled before activation.
 * AimAt gives the right ray a hit, marked valid or not. PressAndRelease fires the right press and
 * release and lets two steps pass. The jump tests expect the body to move to the hit point less
 * the head's local offset, and only when the target is valid, the head touches nothing and, with
 * fading on, the view is already dark. The last test builds a separate Autohand teleporter and
 * drives it through its alternate action.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: teleporting by controller ray (RPMRigTeleport); the rule that a jump needs a valid target and a free head.
    public class TeleportTests : EngineRun
    {
        /// <summary>
        /// An empty interactable whose only use is to fill the ray's valid target list.
        /// </summary>
        class TeleportArea : MonoBehaviour, IXRInteractable { }

        /// <summary>
        /// These fields are shared between the helpers and the tests; xUnit creates a fresh
        /// test-class instance for each test, so none of them carry over from one test to the next.
        /// </summary>
        InputAction rightPress = new InputAction("Right press"), rightRelease = new InputAction("Right release");
        XRRayInteractor rightRay;
        Rigidbody body;
        Transform head;

        RPMRigTeleport Rig()
        {
            var rig = new GameObject("Rig");
            // The rig stays inactive while components are added, so RPMRigTeleport's Awake and
            // OnEnable run only at SetActive(true), after every With call has set its field.
            rig.SetActive(false);
            body = rig.AddComponent<Rigidbody>();
            head = new GameObject("Head camera").transform;
            head.SetParent(rig.transform, false);
            // The head's local offset is subtracted from the aim point: aiming at (5, 0, 3) leaves
            // the body at x 5 − 0.2 = 4.8 and z 3 − 0.5 = 2.5, so the head, not the rig origin,
            // ends up over the point.
            head.localPosition = new Vector3(0.2f, 1.7f, 0.5f);
            var leftRay = new GameObject("Left ray").AddComponent<XRRayInteractor>();
            rightRay = new GameObject("Right ray").AddComponent<XRRayInteractor>();
            var teleport = rig.AddComponent<RPMRigTeleport>()
                .With("BodyRB", body).With("HeadCameraTransform", head)
                .With("LeftTeleportRay", leftRay).With("RightTeleportRay", rightRay)
                .With("LeftTeleportActivate", new InputAction("Left press")).With("LeftTeleportDeactivate", new InputAction("Left release"))
                .With("RightTeleportActivate", rightPress).With("RightTeleportDeactivate", rightRelease);
            rig.SetActive(true);
            return teleport;
        }

        void AimAt(Vector3 point, bool valid)
        {
            var floor = new GameObject("Floor").AddComponent<TeleportArea>();
            if (valid) rightRay.SetValidTargets(floor);
            else rightRay.SetValidTargets();
            // The valid target list and the hit's last argument are set from the same flag, so
            // both checks agree on whether the aim is valid.
            rightRay.SetCurrentHit(new RaycastHit { point = point }, point, Vector3.up, valid);
        }

        void PressAndRelease()
        {
            rightPress.Perform();
            rightPress.Cancel();
            rightRelease.Perform();
            // The two steps after release give the jump time to land before the caller reads the
            // body position.
            EngineLoop.Run(2);
        }

        [Fact]
        public void ReleasingTheButtonPutsTheHeadOverWhereTheRayPoints()
        {
            var teleport = Rig();
            AimAt(new Vector3(5f, 0f, 3f), true);

            rightPress.Perform();
            // Pressing turns the ray on and marks the teleport as started; releasing turns the ray
            // off at once, but the body moves only during the steps that follow.
            Assert.True(rightRay.enabled);
            Assert.True(teleport.TeleportStarted);
            rightRelease.Perform();
            Assert.False(rightRay.enabled);
            EngineLoop.Run(2);

            Assert.Equal(new Vector3(4.8f, 0.1f, 2.5f), body.position);
            // The body must end non-kinematic, so physics drives it again after the jump.
            Assert.False(body.isKinematic);
        }

        [Fact]
        public void NoJumpWithoutAValidTargetOrWhileTheHeadIsInAWall()
        {
            Rig();
            AimAt(new Vector3(5f, 0f, 3f), false);
            PressAndRelease();
            // With no valid target the body stays at the origin.
            Assert.Equal(Vector3.zero, body.position);

            var headTrigger = head.gameObject.AddComponent<HeadCollisionManager>();
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            // The enter message is sent straight to the head trigger; while the wall is inside it,
            // even a valid aim leaves the body where it is.
            headTrigger.SendMessage("OnTriggerEnter", wall);
            AimAt(new Vector3(5f, 0f, 3f), true);
            PressAndRelease();
            Assert.Equal(Vector3.zero, body.position);

            headTrigger.SendMessage("OnTriggerExit", wall);
            // After the exit message, the same valid aim jumps to (4.8, 0.1, 2.5).
            PressAndRelease();
            Assert.Equal(new Vector3(4.8f, 0.1f, 2.5f), body.position);
        }
        // With fading on, the view goes black (ColorFilter_Controller's fade panel) before the jump and clears after it.
        [Fact]
        public void WithFadingTheViewGoesBlackForTheJumpAndClearsAfterIt()
        {
            // UsesFade is set after Rig has activated the component, and the fade still happens,
            // so the flag is read when a jump starts.
            Rig().With("UsesFade", true);
            var panel = new GameObject("Fade panel").AddComponent<MeshRenderer>();
            panel.sharedMaterial = new Material((Shader)null);
            var filter = new GameObject("Color filter");
            // The filter is built inactive so ColorFilter_Controller starts with fadePanel already
            // set; on start it hides the panel, as the next assert checks.
            filter.SetActive(false);
            filter.AddComponent<ColorFilter_Controller>().With("fadePanel", panel);
            filter.SetActive(true);
            Assert.False(panel.gameObject.activeSelf);
            AimAt(new Vector3(5f, 0f, 3f), true);

            rightPress.Perform();
            rightRelease.Perform();
            EngineLoop.Run(10);
            // Ten steps after release the panel is showing and the body is still at the origin,
            // because the jump waits for the fade; ten more steps move the body, and twenty more
            // clear the panel.
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, body.position);
            EngineLoop.Run(10);
            Assert.Equal(new Vector3(4.8f, 0.1f, 2.5f), body.position);
            EngineLoop.Run(20);
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(body.isKinematic);
        }

        // Job: teleporting with the alternate action (XRTeleporterLinkModified): taps shorter than PressTime do not
        // add up; a hold past it starts the aim and letting go ends the teleport.
        [Fact]
        public void HoldingTheAlternateActionAimsAndLettingGoEndsIt()
        {
            var rig = new GameObject("Rig");
            rig.AddComponent<AutohandTeleporter>();
            var player = new GameObject("Player").AddComponent<Autohand.AutoHandPlayer>();
            player.transform.SetParent(rig.transform, false);
            var hand = new GameObject("Teleport hand");
            hand.SetActive(false);
            var teleporter = hand.AddComponent<MovementTeleporterModified>();
            teleporter.enabled = false; // no aim line is drawn here
            teleporter.playerBody = player;
            teleporter.tpAntigravDetector = new GameObject("Antigrav").AddComponent<TeleportAntigravDetector>();
            teleporter.indicator = new VXRLTeleportIndicator { line = hand.AddComponent<LineRenderer>() };
            int started = 0, stopped = 0;
            teleporter.OnStartTeleport = new UnityEngine.Events.UnityEvent();
            teleporter.OnStartTeleport.AddListener(() => started++);
            teleporter.OnStopTeleport = new UnityEngine.Events.UnityEvent();
            teleporter.OnStopTeleport.AddListener(() => stopped++);
            var alt = new InputAction("Alt teleport");
            // The link gets the alternate action and is told to use it; the hand is activated only
            // afterwards, so both settings are in place when it starts.
            hand.AddComponent<XRTeleporterLinkModified>().With("UseAltAction", true).AlternateAction = alt;
            hand.SetActive(true);

            // Two taps of ten steps each are both shorter than the press time and do not add up,
            // so started stays 0.
            for (int tap = 0; tap < 2; tap++) { alt.Perform(); EngineLoop.Run(10); alt.Cancel(); EngineLoop.Run(1); }
            Assert.Equal(0, started);
            alt.Perform();
            // One hold of twenty steps passes the press time and starts the teleport once;
            // cancelling the action stops it within three steps.
            EngineLoop.Run(20);
            Assert.Equal((1, 0), (started, stopped));
            alt.Cancel();
            EngineLoop.Run(3);
            Assert.Equal((1, 1), (started, stopped));
        }
    }
}
