/*
 * Drives a drop zone, a tag-watching trigger and a place-point volume directly. Sending
 * OnTriggerEnter messages stands in for physics, and invoking select and deselect events stands in
 * for hands. A held object entering a zone only waits: the snap, the OnSnap event and hiding the
 * zone's renderer come on release, and grabbing again fires OnRelease and empties the zone.
 * Further tests check that a tag filter turns other objects away, that a one-object zone refuses a
 * second Add, and that a volume given a new object restores the previous one's parent and physics.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: placing a held object in a drop zone (DropZone): it waits while held inside and snaps on release;
    // the zone's rules: a tag, if set, must match, and a zone that takes one object holds one.
    public class DropZoneTests : EngineRun
    {
        // A pickupable as a hand-held object is: select when grabbed, deselect when let go.
        class Crate : MonoBehaviour, IPickupable
        {
            /// <summary>
            /// Both events are invoked with the info of the SimpleMachine on the same object, so
            /// Item adds that component before this one.
            /// </summary>
            readonly MachineEvent select = new MachineEvent(), deselect = new MachineEvent();
            public MachineEvent SelectEvent() => select;
            public MachineEvent DeselectEvent() => deselect;
            public SimpleMachine SharedMachine => GetComponent<SimpleMachine>();
            public Transform Transform => transform;
            public Vector3 OriginalScale => Vector3.one;
            public Bounds Bounds => new Bounds(transform.position, Vector3.one);
            public Vector3 Center => transform.position;
            public bool IsKinematic => false;
            public Rigidbody Rigidbody => GetComponent<Rigidbody>();
            public void Grab() => select.Invoke(SharedMachine.Info);
            public void LetGo() => deselect.Invoke(SharedMachine.Info);
        }

        /// <summary>
        /// Every zone sits at (1, 0.8, 2), turned 90 degrees about Y, so a snapped object can be
        /// checked against that position and yaw. The renderer is passed in because the tests
        /// expect it shown while the zone is empty and hidden while it holds something.
        /// </summary>
        static DropZone Zone(bool allowMultiple = true, string snapTag = "")
        {
            var go = new GameObject("Drop zone");
            go.transform.position = new Vector3(1f, 0.8f, 2f);
            go.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            go.AddComponent<BoxCollider>().isTrigger = true;
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material((Shader)null);
            return go.AddComponent<DropZone>()
                .With("renderComponent", renderer)
                .With("allowMultiple", allowMultiple)
                .With("snapableTag", snapTag);
        }

        static Crate Item(string name, string tag = "Untagged")
        {
            var go = new GameObject(name) { tag = tag };
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<SimpleMachine>();
            return go.AddComponent<Crate>();
        }

        /// <summary>
        /// SendMessage calls any method named OnTriggerEnter on the zone's components, even a
        /// private one, so entry is simulated without a physics step.
        /// </summary>
        static void Enter(DropZone zone, Crate item) => zone.gameObject.SendMessage("OnTriggerEnter", item.GetComponent<Collider>());

        [Fact]
        public void AnObjectLetGoInsideTheZoneSnapsToItAndGrabbingItAgainFreesIt()
        {
            var zone = Zone();
            var crate = Item("Crate");
            // One frame runs before listeners are added so that each component's Start has run.
            EngineLoop.Run(1);
            var snapped = new List<IPickupable>();
            var released = new List<IPickupable>();
            zone.OnSnap.AddListener(snapped.Add);
            zone.OnRelease.AddListener(released.Add);

            // Entering alone must not snap: the zone stays empty and its renderer stays visible
            // until the crate is let go.
            Enter(zone, crate);
            Assert.Empty(snapped);
            Assert.True(zone.isEmpty);
            Assert.True(zone.GetComponent<MeshRenderer>().enabled);

            crate.LetGo();
            Assert.Equal(new IPickupable[] { crate }, snapped);
            Assert.False(zone.isEmpty);
            Assert.Equal(zone.transform.position, crate.transform.position);
            // Snapping copies the zone's rotation as well as its position, hence the yaw of 90
            // degrees.
            Assert.Equal(90f, crate.transform.eulerAngles.y, 3);
            Assert.False(zone.GetComponent<MeshRenderer>().enabled);

            // Grabbing a snapped object frees it, and letting go while still inside snaps it
            // again, so OnSnap fires a second time.
            crate.Grab();
            Assert.Equal(new IPickupable[] { crate }, released);
            Assert.True(zone.isEmpty);
            crate.LetGo();
            Assert.Equal(2, snapped.Count);
        }

        [Fact]
        public void AZoneTakesOnlyItsTagAndAOneObjectZoneTakesNoSecond()
        {
            var tagged = Zone(snapTag: "Battery");
            var single = Zone(allowMultiple: false);
            var battery = Item("Battery", "Battery");
            var cup = Item("Cup");
            var second = Item("Second battery", "Battery");
            EngineLoop.Run(1);

            // The cup is untagged, so the Battery zone stays empty even after the cup is let go
            // inside it.
            Enter(tagged, cup);
            cup.LetGo();
            Assert.True(tagged.isEmpty);
            Enter(tagged, battery);
            battery.LetGo();
            Assert.False(tagged.isEmpty);

            Assert.True(single.Add(cup));
            // Add returns false for a second object in a one-object zone and leaves that object
            // unmoved at the origin. Remove returns true only for an object the zone holds.
            Assert.False(single.Add(second));
            Assert.Equal(Vector3.zero, second.transform.position);
            Assert.True(single.Remove(cup));
            Assert.False(single.Remove(cup));
        }

        // A stand-in place point (FakePlacePointHighlight) watches for objects of its tag entering its volume.
        [Fact]
        public void AFakePlacePointSeesAnObjectOfItsTagEnter()
        {
            var point = new GameObject("Fake place point");
            // The object is inactive while components are added, so Awake waits until
            // SetActive(true), and the fields set through With are already in place by then.
            point.SetActive(false);
            var trigger = point.AddComponent<TriggerHandler>();
            point.AddComponent<FakePlacePointHighlight>().With("objectTag", "Battery");
            point.SetActive(true);
            var battery = new GameObject("Battery");
            battery.SetActive(false);
            // The same applies here: the Tags component gets its tag list before it wakes.
            battery.AddComponent<BrabeMex.Misc.Tags.Tags>().With("tags", new[] { "Battery" });
            battery.AddComponent<BoxCollider>();
            var body = battery.AddComponent<Rigidbody>();
            battery.SetActive(true);
            var entered = new List<Rigidbody>();
            trigger.onBodyEnterTrigger.AddListener(entered.Add);

            point.SendMessage("OnTriggerEnter", battery.GetComponent<Collider>());
            Assert.Equal(new[] { body }, entered);
        }

        // A place-point volume (TaggedOverlapChecker) that is not limited to one object holds the one placed last
        // and lets the one before it go, back to how it was.
        [Fact]
        public void APlacePointVolumeGivenASecondObjectLetsTheFirstGo()
        {
            var zone = new GameObject("Place volume").AddComponent<TaggedOverlapChecker>()
                .With("actsAsPlacePoint", true)
                .With("onlyAllowOnePlacedObject", false);
            // Inside this test, Item means this local function, which builds a grabbable with a
            // rigidbody, not the Crate helper above.
            Autohand.Grabbable Item(string name)
            {
                var go = new GameObject(name);
                go.AddComponent<Rigidbody>();
                return go.AddComponent<Autohand.Grabbable>();
            }
            var first = Item("First");
            var second = Item("Second");
            var handle = Item("Handle of the first");
            // The handle is listed as a child grabbable of the first object, which matters at the
            // end of the test.
            first.grabbableChildren.Add(handle);
            EngineLoop.Run(1);

            zone.Place(first);
            // Placing makes the body kinematic. The second Place must undo this for the first
            // object, unparent it and take the second in its stead.
            Assert.True(first.body.isKinematic);
            zone.Place(second);

            Assert.Same(second, zone.PlacedObject);
            Assert.Same(zone.transform, second.transform.parent);
            Assert.True(second.body.isKinematic);
            Assert.Null(first.transform.parent);
            Assert.False(first.body.isKinematic);

            // The first one's handle is its own again: grabbing it leaves the second where it is.
            new GameObject("Right hand").AddComponent<Autohand.Hand>().TryGrab(handle);
            Assert.Same(second, zone.PlacedObject);
        }
    }
}
