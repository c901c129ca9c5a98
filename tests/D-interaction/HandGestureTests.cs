using System.Collections.Generic;
using Autohand;
using Autohand.Demo;
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.XR.Hands;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: hand-tracking gestures (HandTrackingLinker, HandGestureTrackingManager, BoneDrivenHandGestureEvent,
    // HandGestureResolver, HandFingerGestureTracker): once the platform tracks a hand, the linker binds it and turns
    // its gesture features on; the one gesture whose finger pose matches starts after its hold time, holding an object
    // stops it, a pinch is reported, and losing the hand gives it back to the controller.
    public class HandGestureTests : LocalRig
    {
        static void MakeReady(Hand hand)
        {
            var fingers = new Finger[5];
            for (int i = 0; i < 5; i++)
            {
                var finger = new GameObject(((FingerEnum)i).ToString()).AddComponent<Finger>();
                finger.transform.SetParent(hand.transform, false);
                finger.transform.localPosition = new Vector3(i * 0.03f, 0f, 0f);
                finger.fingerType = (FingerEnum)i;
                Transform Child(Transform parent) { var t = new GameObject("joint").transform; t.SetParent(parent, false); return t; }
                finger.knuckleJoint = Child(finger.transform);
                finger.middleJoint = Child(finger.knuckleJoint);
                finger.distalJoint = Child(finger.middleJoint);
                finger.tip = Child(finger.distalJoint);
                fingers[i] = finger;
            }
            hand.fingers = fingers;
            hand.highlighter = hand.transform;
            hand.handAnimator = hand.gameObject.AddComponent<Animator>();
            new GameObject("Controller link").AddComponent<XRHandControllerLink>().transform.SetParent(hand.transform, false);
        }

        static OpenXRAutoHandTracking TrackingRoot(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<XRHandTrackingEvents>();
            go.AddComponent<HandFingerGestureTracker>();
            return go.AddComponent<OpenXRAutoHandTracking>();
        }

        // A gesture asking the index and middle fingers' first bones to be bent by these angles.
        static BoneDrivenHandGestureEvent Gesture(string name, HandGestureTrackingManager manager, float index, float middle)
        {
            FingerRotationRequirement Bent(FingerEnum finger, float angle) => new FingerRotationRequirement
            {
                finger = finger,
                bone1 = new BoneRotationRequirement { enabled = true, targetLocalEulerRotation = new Vector3(angle, 0f, 0f) },
            };
            var gesture = new GameObject(name).AddComponent<BoneDrivenHandGestureEvent>();
            gesture.trackingManager = manager;
            gesture.fingerRequirements = new List<FingerRotationRequirement> { Bent(FingerEnum.index, index), Bent(FingerEnum.middle, middle) };
            return gesture;
        }

        Hand leftHand;
        OpenXRAutoHandTracking leftTracking, rightTracking;
        HandTrackingLinker linker;
        BoneDrivenHandGestureEvent point, fist;
        HandGestureResolver resolver;

        public HandGestureTests()
        {
            VXRSettingsManager.Instance.LoadSettings();
            leftHand = avatar.autoHandPlayer.handLeft;
            MakeReady(leftHand);
            MakeReady(rightHand);
            leftHand.fingers[1].knuckleJoint.localRotation = Quaternion.Euler(70f, 0f, 0f);
            var vrik = new GameObject("VRIK");
            vrik.SetActive(false);
            vrik.AddComponent<AutohandVRIKInitializer>().handPlayerControllerLink = vrik.AddComponent<XRHandPlayerControllerLink>();
            vrik.SetActive(true);
            leftTracking = TrackingRoot("Left tracking");
            rightTracking = TrackingRoot("Right tracking");
            var linkerGo = new GameObject("Hand tracking");
            linkerGo.SetActive(false);
            linker = linkerGo.AddComponent<HandTrackingLinker>()
                .With("leftHandTracking", leftTracking).With("rightHandTracking", rightTracking);
            linkerGo.SetActive(true);
            var gestures = new GameObject("Gestures");
            gestures.SetActive(false);
            var manager = gestures.AddComponent<HandGestureTrackingManager>().With("handTrackingLinker", linker);
            point = Gesture("Point", manager, 0f, 70f);
            fist = Gesture("Fist", manager, 70f, 70f);
            resolver = gestures.AddComponent<HandGestureResolver>()
                .With("trackingManager", manager).With("gestures", new List<BoneDrivenHandGestureEvent> { point, fist });
            gestures.SetActive(true);
        }

        [Fact]
        public void ATrackedHandsMatchingGestureStartsAndHoldingOrLosingTheHandStopsIt()
        {
            var started = new List<string>();
            var stopped = new List<string>();
            foreach (var g in new[] { point, fist })
            {
                g.OnGestureStartEvent.AddListener((hand, data) => started.Add(g.name + " " + hand.name));
                g.OnGestureStopEvent.AddListener((hand, data) => stopped.Add(g.name));
            }
            var touches = new List<string>();
            var pinch = leftTracking.GetComponent<HandFingerGestureTracker>();
            pinch.OnFingerTouchStart += (tracking, tracker, e) => touches.Add(e.finger1 + "+" + e.finger2);
            pinch.OnFingerTouchStop += (tracking, tracker, e) => touches.Add("-" + e.finger1 + "+" + e.finger2);
            EngineLoop.Run(3);
            Assert.Same(leftHand, linker.BoundLeftHand);
            Assert.False(pinch.enabled);

            leftTracking.GetComponent<XRHandTrackingEvents>().SetTracked(true);
            EngineLoop.Run(3);
            Assert.Empty(started);
            EngineLoop.Run(10);
            Assert.Equal(HandInputMode.HandTracking, linker.LeftInputMode);
            Assert.Equal(new[] { "Point Left hand" }, started);
            Assert.Same(point, resolver.OwningGesture);

            leftHand.fingers[4].tip.position = leftHand.fingers[0].tip.position;
            EngineLoop.Run(1);
            Assert.Equal(new[] { "index+thumb" }, touches);

            leftHand.TryGrab(new GameObject("Cup").AddComponent<Grabbable>());
            EngineLoop.Run(2);
            Assert.Equal(new[] { "Point" }, stopped);
            Assert.Null(resolver.OwningGesture);

            leftTracking.GetComponent<XRHandTrackingEvents>().SetTracked(false);
            Assert.Equal(HandInputMode.Controller, linker.LeftInputMode);
            Assert.False(pinch.enabled);
            Assert.Equal(new[] { "index+thumb", "-index+thumb" }, touches);
        }

        // The hand-tracking menu (HandTrackingUIHandler, MiniMenuLinker): the menu gesture toggles the mini menu,
        // but only while both hands are tracked.
        [Fact]
        public void TheMenuGestureTogglesTheMiniMenuOnlyWithBothHandsTracked()
        {
            var menu = new GameObject("Mini menu");
            menu.SetActive(false);
            new GameObject("Menu parent").AddComponent<MiniMenuLinker>().With("menu", menu);
            var uiGo = new GameObject("Hand tracking UI");
            uiGo.SetActive(false);
            var ui = uiGo.AddComponent<HandTrackingUIHandler>().With("handTrackingLinker", linker);
            uiGo.SetActive(true);
            point.OnGestureStartEvent.AddListener((hand, data) => ui.ToggleMenuOpen());
            var middle = leftHand.fingers[1].knuckleJoint;
            void Gesture()
            {
                middle.localRotation = Quaternion.Euler(70f, 0f, 0f);
                EngineLoop.Run(12);
                middle.localRotation = Quaternion.identity;
                EngineLoop.Run(20);
            }
            EngineLoop.Run(3);

            leftTracking.GetComponent<XRHandTrackingEvents>().SetTracked(true);
            Gesture();
            Assert.False(menu.activeSelf);

            rightTracking.GetComponent<XRHandTrackingEvents>().SetTracked(true);
            Gesture();
            Assert.True(menu.activeSelf);
            Gesture();
            Assert.False(menu.activeSelf);
        }
        // Hand-tracking teleport (HandTrackingTeleporter): the teleport hand's show gesture starts aiming, letting it
        // go cancels, and closing the hand from it executes; with no ground under the aim the player stays where it is.
        [Fact]
        public void TheTeleportHandsShowGestureAimsAndClosingTheHandExecutes()
        {
            var rig = new GameObject("Teleporter");
            rig.SetActive(false);
            var movement = rig.AddComponent<VXRLMovementTeleporter>()
                .With("ahPlayer", avatar.autoHandPlayer).With("teleporter", rig.AddComponent<AutohandTeleporter>());
            var source = rig.AddComponent<VXRLTeleportSource>();
            source.teleporter = movement;
            T Part<T>(string name, bool active = true) where T : Component { var go = new GameObject(name); go.SetActive(active); return go.AddComponent<T>(); }
            source.indicator = new VXRLTeleportIndicator
            {
                indicator = new GameObject("Indicator"), line = rig.AddComponent<LineRenderer>(), particle = Part<ParticleSystem>("Particles"),
                circle = Part<SpriteRenderer>("Circle"), secondaryCircle = Part<SpriteRenderer>("Circle 2"), secondaryBillboard = Part<Billboard>("Billboard", false),
                fullBodyParent = new GameObject("Body").transform, fullBody1 = Part<SpriteRenderer>("Body 1"), fullBody2 = Part<SpriteRenderer>("Body 2"),
            };
            var gestures = new GameObject("Teleport gestures");
            var manager = gestures.AddComponent<HandGestureTrackingManager>()
                .With("handTrackingLinker", linker).With("trackingRole", HandTrackingRole.TeleportHand);
            var show = Gesture("Show", manager, 0f, 70f);
            var execute = Gesture("Execute", manager, 70f, 70f);
            var teleporter = rig.AddComponent<HandTrackingTeleporter>().With("handTrackingLinker", linker)
                .With("showTeleportGesture", show).With("executeTeleportGesture", execute);
            show.OnGestureStartEvent.AddListener(teleporter.StartTeleport);
            show.OnGestureStopEvent.AddListener(teleporter.CancelTeleportUnlessNearExecuteGesture);
            execute.OnGestureStartEvent.AddListener(teleporter.ExecuteTeleport);
            rig.SetActive(true);
            EngineLoop.Run(3);
            rightTracking.GetComponent<XRHandTrackingEvents>().SetTracked(true);
            var index = rightHand.fingers[0].knuckleJoint;
            var middle = rightHand.fingers[1].knuckleJoint;
            Vector3 start = avatar.autoHandPlayer.transform.position;

            middle.localRotation = Quaternion.Euler(70f, 0f, 0f);
            EngineLoop.Run(12);
            Assert.True(source.IsTeleporting());
            middle.localRotation = Quaternion.identity;
            EngineLoop.Run(20);
            Assert.False(source.IsTeleporting());

            middle.localRotation = Quaternion.Euler(70f, 0f, 0f);
            EngineLoop.Run(12);
            Assert.True(source.IsTeleporting());
            index.localRotation = Quaternion.Euler(70f, 0f, 0f);
            EngineLoop.Run(12);
            Assert.False(source.IsTeleporting());
            EngineLoop.Run(30);
            Assert.False(movement.TeleportSequenceRunning);
            Assert.Equal(start, avatar.autoHandPlayer.transform.position);
        }
    }
}
