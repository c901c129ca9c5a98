/*
 * Builds a hook with a trigger collider and a place point, plus a RemoveStethoscope lesson step
 * that points at that place. A hand grabs a stethoscope and moves it into the trigger. While the
 * stethoscope is held nothing is placed. Release places it: onPlace fires once, the stethoscope
 * snaps to the hook's position and its body turns kinematic. RemoveStethPlace then fires onRemove,
 * clears the placement, and the stethoscope is gone one frame later.
 */
using Autohand;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The stethoscope's hook: let go of it there and the hook holds it; the lesson's step that
    // takes it away lets go of it and removes it from the scene.
    public class StethoscopeTests : HealthSafetyRun
    {
        [Fact]
        public void TheHookHoldsTheStethoscopeUntilTheLessonTakesItAway()
        {
            var hook = new GameObject("Stethoscope Hook");
            hook.transform.position = new Vector3(1, 1.5f, 0);
            hook.AddComponent<BoxCollider>().isTrigger = true;
            var place = hook.AddComponent<DalmebexPlacePoint>();
            int placed = 0, removed = 0;
            place.onPlace.AddListener(() => placed++);
            place.onRemove.AddListener(() => removed++);
            var remover = new GameObject("Lesson").AddComponent<RemoveStethoscope>();
            remover.stethPlace = place;

            var stethoscope = new GameObject("Stethoscope");
            var body = stethoscope.AddComponent<Rigidbody>();
            var tube = stethoscope.AddComponent<CapsuleCollider>();
            var grab = stethoscope.AddComponent<Grabbable>();
            EngineLoop.Run(1);

            var hand = MakeHand();
            hand.TryGrab(grab);
            // The offset from the hook, 0.1 down and 0.1 back, makes the snap to the hook's exact
            // position visible in the asserts.
            stethoscope.transform.position = new Vector3(1, 1.4f, 0.1f);
            hook.SendMessage("OnTriggerEnter", tube);
            Assert.False(place.GetIsPlaced);
            hand.Release();

            // Placing happens on release, not on trigger entry, so the count moves from zero to
            // one only here.
            Assert.Equal(1, placed);
            Assert.Same(stethoscope, place.GetPlacedObject);
            Assert.Equal(hook.transform.position, stethoscope.transform.position);
            Assert.True(body.isKinematic);

            remover.RemoveStethPlace();
            Assert.Equal(1, removed);
            Assert.False(place.GetIsPlaced);
            EngineLoop.Run(1);
            // Unity's overloaded == reports a destroyed object as null, so this holds once the
            // stethoscope has been destroyed.
            Assert.True(stethoscope == null);
        }
    }
}
