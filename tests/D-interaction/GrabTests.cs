/*
 * Exercises grabbable dials and a play-area barrier by creating hands, rigidbodies and grabbables
 * in code, setting rotations by hand and advancing frames so the components react. A dial is
 * expected to follow a hand only while grabbed, with its body non-kinematic then, and to report an
 * angle, a value and one change event. Once released it is kinematic and pulled back to where it
 * was left. The networked dial's serialized state is written by one instance and read by another,
 * which must then report the same angle and value. The barrier test checks that a grabbable
 * leaving the trigger is returned only if it carries RememberTransform.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: grab and turn dials; grabbables that leave their area go back (NewGrabbableDial, GrabbableBarrier).
    public class GrabTests : EngineRun
    {
        /// <summary>
        /// Each dial gets a kinematic rigidbody and a Grabbable on the same object as the dial
        /// component, and the tests read all three back through the returned tuple.
        /// </summary>
        static (NewGrabbableDial dial, Grabbable grab, Rigidbody body) Dial()
        {
            var go = new GameObject("Dial");
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            var grab = go.AddComponent<Grabbable>();
            var dial = go.AddComponent<NewGrabbableDial>();
            return (dial, grab, body);
        }

        [Fact]
        public void ADialTurnedByAHandGivesTheSnappedValueAndStaysWhereItWasLeft()
        {
            var (dial, grab, body) = Dial();
            var hand = new GameObject("Right hand").AddComponent<Hand>();
            EngineLoop.Run(1);
            int changes = 0;
            // Counting events shows that the turn while held raises one change and the later turn
            // after release raises none.
            dial.AngleChangedEvent.AddListener(() => changes++);

            hand.TryGrab(grab);
            Assert.False(body.isKinematic);
            // Setting the rotation directly stands in for a hand turning the dial, and the next
            // frame lets the dial read it.
            dial.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            EngineLoop.Run(1);

            Assert.Equal(100f, dial.GetCurrentAngle(), 3);
            Assert.Equal(460f / 720f, dial.GetCurrentValue(), 4);
            Assert.Equal(1, changes);

            hand.Release();
            Assert.True(body.isKinematic);
            // After release this rotation does not stick: a frame later the yaw is back at 90 and
            // no event is raised.
            dial.transform.localEulerAngles = new Vector3(0f, 200f, 0f);
            EngineLoop.Run(1);
            Assert.Equal(90f, dial.transform.localEulerAngles.y, 3);
            Assert.Equal(1, changes);

            // An inverted dial reads the same angle from the other end of its range.
            dial.With("invertValue", true);
            hand.TryGrab(grab);
            EngineLoop.Run(1);
            Assert.Equal(260f / 720f, dial.GetCurrentValue(), 4);
        }

        [Fact]
        public void ADialHeldPastItsLimitGoesBackToTheLastAngleItTook()
        {
            var (dial, grab, _) = Dial();
            dial.MaximumAngle = 90f;
            // A snap amount of zero keeps the readings free of snapping, so the limit alone
            // decides where the dial ends up.
            dial.snapAngleAmount = 0;
            var hand = new GameObject("Left hand").AddComponent<Hand>();
            EngineLoop.Run(1);
            hand.TryGrab(grab);

            dial.transform.localEulerAngles = new Vector3(0f, 60f, 0f);
            EngineLoop.Run(1);
            // 120 degrees is beyond the 90 degree maximum, so the dial is expected to return to
            // 60, the last angle it accepted.
            dial.transform.localEulerAngles = new Vector3(0f, 120f, 0f);
            EngineLoop.Run(1);

            Assert.Equal(60f, dial.transform.localEulerAngles.y, 3);
            Assert.Equal(420f / 450f, dial.GetCurrentValue(), 4);
        }

        [Fact]
        public void AJoiningCopyOfANetworkedDialTurnedPastARevolutionReadsTheSameAngle()
        {
            var go = new GameObject("Dial");
            go.AddComponent<Rigidbody>().isKinematic = true;
            var grab = go.AddComponent<Grabbable>();
            var dial = go.AddComponent<NewGrabbableDialNetworked>();
            dial.MaximumAngle = 720f;
            var hand = new GameObject("Right hand").AddComponent<Hand>();
            EngineLoop.Run(1);
            hand.TryGrab(grab);
            // The yaw steps from 350 to 10, crossing a full turn. With a maximum of 720, the dial
            // is expected to keep counting beyond 360 instead of dropping back to a small angle.
            foreach (float y in new[] { 90f, 180f, 270f, 350f, 10f })
            {
                dial.transform.localEulerAngles = new Vector3(0f, y, 0f);
                EngineLoop.Run(1);
            }
            Assert.Equal(375f, dial.GetCurrentAngle(), 3);

            // The state the dial's owner writes, as a client joining now reads it.
            var copy = new GameObject("Dial copy").AddComponent<NewGrabbableDialNetworked>();
            copy.MaximumAngle = 720f;
            // A PhotonStream built with true is a writing stream. The copy reads from a stream
            // built with false over the written array, as a joining client receives the owner's
            // state.
            var written = new Photon.Pun.PhotonStream(true, null);
            dial.OnPhotonSerializeView(written, default);
            copy.OnPhotonSerializeView(new Photon.Pun.PhotonStream(false, written.ToArray()), default);

            Assert.Equal(375f, copy.GetCurrentAngle(), 3);
            Assert.Equal(dial.GetCurrentValue(), copy.GetCurrentValue(), 4);
        }

        [Fact]
        public void AGrabbableLeavingTheBarrierGoesBackToWhereItWasRemembered()
        {
            // The barrier starts with an empty list, so it only knows of objects that enter its
            // trigger.
            var barrier = new GameObject("Play area").AddComponent<GrabbableBarrier>().With("grabbables", new List<Grabbable>());
            var shelf = new GameObject("Shelf");
            shelf.transform.position = new Vector3(0f, 1f, 0f);

            GameObject Item(string name, bool remembered)
            {
                var go = new GameObject(name);
                go.transform.SetParent(shelf.transform, false);
                go.transform.localPosition = new Vector3(0.2f, 0f, 0f);
                var body = go.AddComponent<Rigidbody>();
                go.AddComponent<BoxCollider>();
                go.AddComponent<Grabbable>();
                // Only the wrench carries RememberTransform, and it starts on the shelf at world
                // (0.2, 1, 0), the shelf's (0, 1, 0) plus the local offset.
                if (remembered) go.AddComponent<RememberTransform>();
                return go;
            }
            var wrench = Item("Wrench", true);
            var rag = Item("Rag", false);

            foreach (var item in new[] { wrench, rag })
            {
                var collider = item.GetComponent<Collider>();
                barrier.SendMessage("OnTriggerEnter", collider);
                // Each item enters, is moved far away with a downward speed and then exits, as if
                // it had fallen out of the play area.
                item.transform.position = new Vector3(5f, -3f, 2f);
                item.GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, -2f, 0f);
                barrier.SendMessage("OnTriggerExit", collider);
            }

            // The wrench is put back at its remembered position with no velocity, while the rag,
            // with nothing remembered, stays where it fell.
            Assert.Equal(new Vector3(0.2f, 1f, 0f), wrench.transform.position);
            Assert.Equal(Vector3.zero, wrench.GetComponent<Rigidbody>().linearVelocity);
            Assert.Equal(new Vector3(5f, -3f, 2f), rag.transform.position);
        }
    }
}
