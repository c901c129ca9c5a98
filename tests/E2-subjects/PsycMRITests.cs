/*
 * Drives two psychology MRI tools in an offline room, where the room's creator is the master
 * client and so acts as host. The first test builds sequence buttons, screens and images, picks
 * sequence 1, then scans, progresses and stops, counting 60 frames a second. The second test puts
 * brain regions on an Autohand place point and has PsycAnswerCheckerBrainMatching judge them by
 * object name. It counts the right and wrong events and watches the right and wrong UI objects,
 * including after a reset.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the host-run MRI demo. The host picks a sequence, whose first three images cycle on both
    // screens; a scan shows the base brain after five seconds, progressing shows the sequence's
    // result, and stopping blanks the screens.
    public class PsycMRITests : EngineRun
    {
        /// <summary>
        /// Each picture is a named 1x1 sprite. The tests only compare sprite identity.
        /// </summary>
        static Sprite Picture(string name)
        {
            var s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            s.name = name;
            return s;
        }

        static Image Screen(string name) => new GameObject(name).AddComponent<Image>();

        [Fact]
        public void HostPicksASequenceScansAndStops()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var buttons = new Button[2];
            var sequences = new List<Sprite>[2];
            for (int b = 0; b < 2; b++)
            {
                buttons[b] = new GameObject("Sequence " + b).AddComponent<Button>();
                // Every sequence has four pictures, s0-0 to s1-3. The first three cycle on the
                // screens and the fourth is the scan result.
                sequences[b] = Enumerable.Range(0, 4).Select(i => Picture("s" + b + "-" + i)).ToList();
                buttons[b].gameObject.AddComponent<PsycSequence>().sequence = sequences[b];
            }
            var screen = Screen("Sequence image");
            var copy = Screen("Sequence image copy");
            var result = Screen("Result");
            var brain = Picture("Brain");
            var blank = Picture("Blank");
            var nonHostLockout = new GameObject("Non-host lockout");
            var go = new GameObject("MRI host controls");
            go.SetActive(false);
            // The controls stay inactive until all fields are set, with a fixed view ID of their
            // own.
            go.AddComponent<PhotonView>().ViewID = 31;
            var controls = go.AddComponent<PsycMRIHostControls>()
                .With("sequence_buttons", buttons)
                .With("sequence_image", screen).With("sequence_image_copy", copy).With("mri_result_image", result)
                .With("base_brain_image", brain).With("blank_screen", blank)
                .With("non_host_lockout", nonHostLockout)
                .With("audioSource", new GameObject("Scanner").AddComponent<AudioSource>());
            go.SetActive(true);
            EngineLoop.Run(2);
            // Being host here, this client sees no lockout.
            Assert.False(nonHostLockout.activeSelf);

            buttons[1].onClick.Invoke();
            EngineLoop.Run(1);
            // Picking sequence 1 shows its first picture on both screens at once.
            Assert.Same(sequences[1][0], screen.sprite);
            Assert.Same(sequences[1][0], copy.sprite);
            var shown = new HashSet<Sprite>();
            for (int f = 0; f < 60 * 4; f++) { EngineLoop.Run(1); shown.Add(screen.sprite); }
            // Over four seconds the screen shows exactly pictures 0 to 2 of the sequence and never
            // the fourth.
            Assert.Equal(sequences[1].Take(3).ToHashSet(), shown);

            controls.SyncStartScan();
            EngineLoop.Run(60 * 4);
            // Four seconds into the scan no result is shown yet.
            Assert.Null(result.sprite);
            EngineLoop.Run(60 * 2);
            // By six seconds the base brain is on the result screen.
            Assert.Same(brain, result.sprite);

            controls.SyncProgressScan();
            EngineLoop.Run(1);
            // Progressing swaps in the sequence's fourth picture, index 3, as the result.
            Assert.Same(sequences[1][3], result.sprite);

            controls.SyncStopAll();
            EngineLoop.Run(60 * 2);
            // Within two seconds of stopping, both sequence screens show the blank picture.
            Assert.Same(blank, screen.sprite);
            Assert.Same(blank, copy.sprite);
        }

        // Brain-region matching: a drop zone shows right or wrong for the region placed on it, by
        // name, for everyone; nothing placed checks nothing, and a reset clears it.
        [Fact]
        public void DropZoneShowsRightOrWrongForThePlacedRegion()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var zone = new GameObject("Amygdala zone").AddComponent<Autohand.PlacePoint>();
            var right = new GameObject("Right");
            var wrong = new GameObject("Wrong");
            right.SetActive(false);
            wrong.SetActive(false);
            var go = new GameObject("Checker");
            go.SetActive(false);
            go.transform.SetParent(zone.transform);
            // The checker sits under the zone it judges and is inactive until its answer, UI
            // objects and events are set.
            go.AddComponent<PhotonView>().ViewID = 32;
            int rights = 0, wrongs = 0;
            var onRight = new UnityEngine.Events.UnityEvent();
            var onWrong = new UnityEngine.Events.UnityEvent();
            onRight.AddListener(() => rights++);
            onWrong.AddListener(() => wrongs++);
            var checker = go.AddComponent<PsycAnswerCheckerBrainMatching>().With("answer", "Amygdala")
                .With("right_ui", right).With("wrong_ui", wrong).With("OnRight", onRight).With("OnWrong", onWrong);
            go.SetActive(true);
            EngineLoop.Run(1);
            // A region is only a grabbable whose object name is what gets compared with the
            // answer.
            Autohand.Grabbable Region(string name) => new GameObject(name).AddComponent<Autohand.Grabbable>();

            checker.CheckAnswer();
            EngineLoop.Run(1);
            // Checking an empty zone raises neither event.
            Assert.Equal((0, 0), (rights, wrongs));

            var hippocampus = Region("Hippocampus");
            zone.Place(hippocampus);
            checker.CheckAnswer();
            EngineLoop.Run(1);
            Assert.True(wrong.activeSelf);
            // A hippocampus on the amygdala zone counts as wrong.
            Assert.False(right.activeSelf);

            zone.Remove(hippocampus);
            zone.Place(Region("Amygdala"));
            checker.CheckAnswer();
            EngineLoop.Run(1);
            Assert.True(right.activeSelf);
            Assert.False(wrong.activeSelf);
            // One wrong and then one right check leave each counter at one.
            Assert.Equal((1, 1), (rights, wrongs));

            checker.SyncReset();
            EngineLoop.Run(1);
            // The reset hides both the right and the wrong UI.
            Assert.False(right.activeSelf || wrong.activeSelf);
        }
    }
}
