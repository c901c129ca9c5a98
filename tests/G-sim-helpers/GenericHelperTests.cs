/*
 * Covers the shared helper components on the engine loop, which runs 60 frames per simulated
 * second: the layered EventTrigger, ToggleGameObject, the camera-facing LookAtCamera and
 * billboard, Singleton lookup, the ordered LoopDictionary, VXRLTransformFollower, TimerCount, the
 * delayed hover exit of HoverUIEvent and FastParentConstraintManager. Private settings are written
 * by reflection through Set, usually while an object is inactive so that they are in place when it
 * wakes. Each test then sends messages or ticks the loop and asserts on events logged in order, on
 * positions or on active flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The generic helpers that scenes wire together, run on the stand-in loop. Physics contacts
    // reach a component as the engine delivers them, by message.
    public class GenericHelperTests : EngineRun
    {
        [Fact]
        public void EventTriggerFiresFirstEnterAndLastExitForCollidersOnItsLayersOnly()
        {
            var trigger = new GameObject("Door Trigger").AddComponent<EventTrigger>();
            // Only layer 8 counts; the hand and foot below are on 8 and the wall on 9.
            Set(trigger, "DesiredMask", (LayerMask)(1 << 8));
            trigger.triggerEnterEventDelay = 0.5f;
            var log = new List<string>();
            trigger.FirstTriggerEnter.AddListener(() => log.Add("first"));
            trigger.TriggerEntered.AddListener(() => log.Add("enter"));
            trigger.TriggerLeft.AddListener(() => log.Add("left"));
            trigger.LastTriggerExit.AddListener(() => log.Add("last"));
            trigger.delayedTriggerEnterEvent.AddListener(() => log.Add("delayed"));
            Collider hand = Body("Hand", 8), foot = Body("Foot", 8), wall = Body("Wall", 9);

            trigger.gameObject.SendMessage("OnTriggerEnter", hand);
            trigger.gameObject.SendMessage("OnTriggerEnter", hand);
            trigger.gameObject.SendMessage("OnTriggerEnter", foot);
            trigger.gameObject.SendMessage("OnTriggerEnter", wall);
            // The first counted entry logs enter before first; the hand's second entry is ignored,
            // the foot logs only enter, and the wall is filtered out by its layer.
            Assert.Equal(new[] { "enter", "first", "enter" }, log);

            // 40 frames is two thirds of a second, past both half-second delays.
            EngineLoop.Run(40); // two delays of half a second
            // One delayed event fires for each counted entry, hand and foot.
            Assert.Equal(2, log.Count(x => x == "delayed"));

            log.Clear();
            trigger.gameObject.SendMessage("OnTriggerExit", hand);
            trigger.gameObject.SendMessage("OnTriggerExit", wall);
            // The hand leaving logs left, but not last, because the foot is still inside; the wall
            // is still ignored.
            Assert.Equal(new[] { "left" }, log);
            // Destroyed with the foot still inside, it lets the foot out.
            Object.Destroy(trigger.gameObject);
            // A tick makes the destroy take effect.
            EngineLoop.Tick();
            Assert.Equal(new[] { "left", "left", "last" }, log);
        }

        [Fact]
        public void ToggleGameObjectFlipsItsObjectAndShowsOneOfItsList()
        {
            var toggle = new GameObject("Toggle").AddComponent<ToggleGameObject>();
            var panel = new GameObject("Panel");
            panel.SetActive(false);
            Set(toggle, "objectToToggle", panel);
            // Each ToggleObject call flips the panel's active flag.
            toggle.ToggleObject();
            Assert.True(panel.activeSelf);
            toggle.ToggleObject();
            Assert.False(panel.activeSelf);

            var pages = new List<GameObject> { new GameObject("Page 1"), new GameObject("Page 2"), new GameObject("Page 3") };
            Set(toggle, "objectsToToggle", pages);
            // multipleObjects is switched on along with the list before the list methods are used.
            Set(toggle, "multipleObjects", true);
            // The given page is shown and every other page in the list is hidden.
            toggle.EnableOnlyOneObjectInList(pages[1]);
            Assert.Equal(new[] { false, true, false }, pages.Select(p => p.activeSelf));
            toggle.DisableAllObjectsInList();
            Assert.All(pages, p => Assert.False(p.activeSelf));
        }

        [Fact]
        public void LookAtCameraAndBillboardTurnTowardTheMainCamera()
        {
            // The MainCamera tag is what Camera.main looks for.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 5, 10);
            var sign = new GameObject("Sign").AddComponent<LookAtCamera>();
            var board = new GameObject("Board").AddComponent<billboard>();
            board.transform.position = new Vector3(10, 0, 10);

            // 600 frames, ten seconds, let both turn fully toward the camera.
            EngineLoop.Run(600);

            Vector3 toCamera = (cam.transform.position - sign.transform.position).normalized;
            Assert.True(Vector3.Dot(sign.transform.forward, toCamera) > 0.999f);
            // The billboard turns about its vertical axis only, its back to the camera.
            Vector3 boardForward = board.transform.forward;
            Assert.Equal(0, boardForward.y, 3);
            // The camera lies in the −x direction from the board at (10, 0, 10), so the board
            // faces +x, away from it.
            Assert.True(Vector3.Dot(boardForward, Vector3.right) > 0.999f);
        }

        [Fact]
        public void SingletonFindsTheSceneInstanceOrMakesOne()
        {
            var existing = new GameObject("Score").AddComponent<ScoreKeeper>();
            // The instance already in the scene is the one returned.
            Assert.Same(existing, Singleton<ScoreKeeper>.Instance);

            // No HintKeeper exists, so Instance creates one that a scene search then finds.
            var made = Singleton<HintKeeper>.Instance;
            Assert.NotNull(made);
            Assert.Same(made, Object.FindObjectOfType<HintKeeper>());
        }

        [Fact]
        public void LoopDictionaryKeepsInsertionOrderThroughReplaceAndRemove()
        {
            var steps = new LoopDictionary<string, int>();
            steps.Add("wash", 1);
            steps.Add("rinse", 2);
            steps.Add("dry", 3);
            // Replacing a value keeps its key in place: wash stays first, now 10.
            steps["wash"] = 10;
            // TryAdd on an existing key returns false and keeps the value 3.
            Assert.False(steps.TryAdd("dry", 30));
            steps.Remove("rinse");

            Assert.Equal(new[] { "wash", "dry" }, steps.Keys);
            Assert.Equal(new[] { 10, 3 }, steps.Values);
            // After rinse is removed, index 1 is dry and index 2 is out of range.
            Assert.True(steps.TryGetAtIndex(1, out var second));
            Assert.Equal("dry", second.Value.Key);
            Assert.False(steps.TryGetAtIndex(2, out _));
        }

        [Fact]
        public void TransformFollowerKeepsTheOffsetInTheTargetsFrameOnTheAxesItFollows()
        {
            var target = new GameObject("Tray").transform;
            target.position = new Vector3(1, 2, 3);
            target.rotation = Quaternion.Euler(0, 90, 0);
            var go = new GameObject("Label");
            go.SetActive(false);
            go.transform.position = new Vector3(0, 5, 0);
            var follower = go.AddComponent<VXRLTransformFollower>();
            Set(follower, "target", target);
            Set(follower, "updateMode", VXRLTransformFollower.UpdateMode.Update);
            Set(follower, "followType", VXRLTransformFollower.FollowType.Position);
            Set(follower, "positionOffset", new Vector3(0, 0, 1)); // one ahead of the tray
            Set(follower, "positionMask", new Vector3(1, 0, 1));   // keeps its own height
            // The settings are written while the label is inactive, so the follower starts with
            // them.
            go.SetActive(true);

            EngineLoop.Tick();
            // Turned 90 degrees, the tray maps the offset (0, 0, 1) to world (1, 0, 0), giving (2,
            // 2, 3); the mask keeps the label's own y of 5.
            Assert.True(Vector3.Distance(new Vector3(2, 5, 3), go.transform.position) < 1e-4f);
            // Following position only leaves the rotation untouched.
            Assert.Equal(Quaternion.identity, go.transform.rotation);

            // Smoothed, it closes 1 - e^(-speed x frame time) of the gap each frame.
            Set(follower, "followSpeed", 10f);
            target.position += new Vector3(0, 0, 10);
            EngineLoop.Tick();
            // The tray moves to z 13; one frame closes 1 − e^(−10/60) ≈ 0.1535 of the gap of 10,
            // so z becomes about 4.535.
            Assert.Equal(3 + (1 - Mathf.Exp(-10f / 60)) * 10, go.transform.position.z, 3);
        }

        [Fact]
        public void TimerCountCountsDownToZeroReportingProgressAndFinishes()
        {
            var timer = new GameObject("Timer").AddComponent<TimerCount>();
            Set(timer, "startValue", 3);
            Set(timer, "endValue", 0);
            var progress = new List<float>();
            bool finished = false;
            timer.OnPercentCompleteChanged = new UnityEngine.Events.UnityEvent<float>();
            timer.OnPercentCompleteChanged.AddListener(progress.Add);
            timer.OnTimerFinish = new UnityEngine.Events.UnityEvent();
            timer.OnTimerFinish.AddListener(() => finished = true);

            timer.StartTimer();
            // Four seconds covers the three one-second counts from 3 down to 0.
            EngineLoop.Run(4 * 60); // one count a second
            // Progress is reported after each count, 1/3, 2/3 and 1, with no report for the
            // starting 0.
            Assert.Equal(new[] { 1f / 3, 2f / 3, 1f }, progress);
            Assert.True(finished);
        }

        [Fact]
        public void HoverLeftAndEnteredAgainBeforeTheDelayedCheckStaysHovered()
        {
            var hover = new GameObject("Answer").AddComponent<HoverUIEvent>();
            var log = new List<string>();
            hover.OnHoverEnter += e => log.Add("enter");
            hover.OnHoverExit += e => log.Add("exit");

            hover.OnPointerEnter(null);
            hover.OnPointerExit(null);
            hover.OnPointerEnter(null);
            EngineLoop.Run(2);
            // The exit followed by a fresh entry before the delayed check logs no exit, and the
            // second entry does not log enter again.
            Assert.Equal(new[] { "enter" }, log);

            hover.OnPointerExit(null);
            // Left with no new entry, the delayed check reports the exit within two frames.
            EngineLoop.Run(2);
            Assert.Equal(new[] { "enter", "exit" }, log);
        }

        [Fact]
        public void AConstraintWeightedUnderOneKeepsClosingOnATargetThatHasStopped()
        {
            var hand = new GameObject("Hand").transform;
            var tag = new GameObject("Tag").transform;
            // A weight of 0.5 moves the tag half of the remaining gap each tick.
            FastParentConstraintManager.Instance.Register(tag, hand, 0.5f);
            hand.position = new Vector3(8, 0, 0);
            EngineLoop.Tick(); // half the gap
            Assert.Equal(4f, tag.position.x, 3);

            EngineLoop.Run(30);
            // Thirty more halvings shrink the gap from 4 to about 4×0.5³⁰, well under 1e-3.
            Assert.True(Vector3.Distance(hand.position, tag.position) < 1e-3f);
        }

        [Fact]
        public void ARegisteredConstraintPutsItsFollowerOnATargetThatStandsStill()
        {
            var hand = new GameObject("Hand").transform;
            hand.position = new Vector3(0, 1, 2);
            var tag = new GameObject("Tag").transform;
            // Registered with the default weight, the tag lands on the target in a single tick.
            FastParentConstraintManager.Instance.Register(tag, hand);
            EngineLoop.Tick();
            Assert.Equal(new Vector3(0, 1, 2), tag.position);
        }

        /// <summary>
        /// Private types, so HintKeeper has no instance until Singleton creates one.
        /// </summary>
        private class ScoreKeeper : MonoBehaviour { }
        private class HintKeeper : MonoBehaviour { }

        private static Collider Body(string name, int layer)
        {
            // A box collider on the given layer, the layer being what EventTrigger's mask tests.
            var go = new GameObject(name) { layer = layer };
            return go.AddComponent<BoxCollider>();
        }

        private static void Set(object target, string field, object value)
        {
            // GetField returns null for a name it cannot find, which makes SetValue throw; private
            // fields declared on a base class are not found with these flags.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
