/*
 * Checks the history and literature room components: the tape recorder that unlocks a recording on
 * the fifth tape, the radio that shows a question once its recording ends, the shelf that shows
 * books in turn, the letter wheels and the locker they open, and a mansion door that moves the
 * hint on. Objects are built with the Scene helpers, private fields are filled by name with Set,
 * and contacts arrive by message as the engine sends them. EngineLoop frames let start-up,
 * deferred destruction and per-frame checks take effect before each assertion.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the history and literature rooms: collect the tapes, hear a recording, read the books.
    public class HistoryTests : EngineRun
    {
        [Fact]
        public void FifthTapeDroppedInTheRecorderUnlocksTheHiddenRecording()
        {
            var video = Scene.Object("Tape video", false);
            var oldVideo = Scene.Object("Lobby video");
            int unlocked = 0;
            var events = new UnityEvent();
            events.AddListener(() => unlocked++);
            // The recorder's particles, sound, both videos, unlock event and count text are all
            // set before its first frame.
            var recorder = Scene.Make<CollectTapes>("Recorder")
                .Set("particles", Scene.Make<ParticleSystem>("Fizz"))
                .Set("fizzle", Scene.Make<AudioSource>("Fizzle"))
                .Set("video", video).Set("oldVideo", oldVideo)
                .Set("onEventTriggered", events)
                .Set("tapeText", Scene.Make<TextMeshProUGUI>("Count"));
            EngineLoop.Run(1);

            // Drop sends a new object into the recorder's trigger and then runs a frame, because
            // Unity carries out Destroy only at the end of a frame.
            void Drop(string name)
            {
                var item = new GameObject(name);
                recorder.gameObject.SendMessage("OnTriggerEnter", item.AddComponent<BoxCollider>());
                EngineLoop.Run(1);
            }

            // The notebook is not counted, so only items named Tape add to the count.
            Drop("Notebook");
            for (int i = 0; i < 4; i++) Drop("Tape");
            // After four tapes the count and its text both read 4, the recording is still hidden
            // and every dropped tape has been removed.
            Assert.Equal(4, recorder.tapesCollected);
            Assert.Equal("4", recorder.Get<TextMeshProUGUI>("tapeText").text);
            Assert.False(video.activeSelf);
            Assert.Null(GameObject.Find("Tape"));

            // The fifth tape shows the new video, hides the lobby video and fires the unlock event
            // once.
            Drop("Tape");
            Assert.True(video.activeSelf);
            Assert.False(oldVideo.activeSelf);
            Assert.Equal(1, unlocked);
        }

        [Fact]
        public void QuestionAppearsOnlyAfterTheRecordingHasPlayedToTheEnd()
        {
            var question = Scene.Object("Question");
            var play = Scene.Object("Play");
            var pause = Scene.Object("Pause", false);
            var audio = Scene.Make<AudioSource>("Speech");
            // 4410 samples at 44100 Hz make a clip of a tenth of a second.
            audio.clip = AudioClip.Create("speech", 4410, 1, 44100, false);
            Scene.Make<JapaneseAudioTrigger>("Radio")
                .Set("japaneseQuestion", question).Set("audioSource", audio)
                .Set("playButton", play).Set("pauseButton", pause);
            // With the play button showing from the start, nothing has played yet and the question
            // stays hidden.
            EngineLoop.Run(2);
            Assert.False(question.activeSelf);

            // Playing: the player shows pause; then at the end it shows play again.
            play.SetActive(false); pause.SetActive(true);
            EngineLoop.Run(2);
            Assert.False(question.activeSelf);
            // Switching from pause back to play marks the end of playback, and one frame later the
            // question shows.
            pause.SetActive(false); play.SetActive(true);
            EngineLoop.Run(1);
            Assert.True(question.activeSelf);
        }

        [Fact]
        public void BooksAreShownOneAfterAnotherAndTheLastOneCompletesTheReading()
        {
            // Only the first chapter starts visible.
            var books = new List<GameObject> { Scene.Object("Chapter 1"), Scene.Object("Chapter 2", false), Scene.Object("Chapter 3", false) };
            var shelf = Scene.Make<TKMBBookManager>("Shelf");
            shelf.books = books;
            shelf.eventsOnComplete = new UnityEvent();
            int completed = 0;
            shelf.eventsOnComplete.AddListener(() => completed++);

            // Each call hides the current book and shows the next one.
            shelf.EnableNextBook();
            Assert.Equal(new[] { false, true, false }, books.ConvertAll(b => b.activeSelf).ToArray());
            shelf.EnableNextBook();
            Assert.True(books[2].activeSelf);
            Assert.Equal(0, completed);
            // A call on the last book keeps it shown and fires the completion event once.
            shelf.EnableNextBook();
            Assert.True(books[2].activeSelf);
            Assert.Equal(1, completed);
        }
        [Fact]
        public void CodewheelReadsTheLetterOfTheEighthOfATurnItIsSetTo()
        {
            var wheel = Scene.Make<VXR.Codewheel>("Cipher wheel")
                .Set("letters", new[] { "A", "B", "C", "D", "E", "F", "G", "H" });
            EngineLoop.Run(1);

            // The assertions fix where the boundaries fall: 45 and 67.9 degrees read B, 300 reads
            // H and 350 reads A.
            wheel.transform.localEulerAngles = new Vector3(45f, 0f, 0f);
            Assert.Equal("B", wheel.returnCurrentLetter());
            wheel.transform.localEulerAngles = new Vector3(67.9f, 0f, 0f);
            Assert.Equal("B", wheel.returnCurrentLetter());
            wheel.transform.localEulerAngles = new Vector3(300f, 0f, 0f);
            Assert.Equal("H", wheel.returnCurrentLetter());
            wheel.transform.localEulerAngles = new Vector3(350f, 0f, 0f);
            Assert.Equal("A", wheel.returnCurrentLetter());
        }

        [Fact]
        public void LockerOpensOnlyWhenAHandPressesItWithTheFourWheelsSpellingTheCode()
        {
            // All four wheels use the same letter order, so each one spells its letter from its
            // angle alone.
            var wheels = new GameObject[4];
            for (int i = 0; i < wheels.Length; i++)
                wheels[i] = Scene.Make<VXR.Codewheel>("Wheel " + i)
                    .Set("letters", new[] { "L", "I", "A", "B", "C", "D", "F", "E" }).gameObject;
            var smallLock = Scene.Object("Padlock");
            var audio = Scene.Make<AudioSource>("Lock audio");
            audio.clip = AudioClip.Create("unlock", 44100, 1, 44100, false);
            var locker = Scene.Make<BoxCollider>("Locker button").gameObject.AddComponent<WW2LockTrigger>()
                .Set("codeWheels", wheels).Set("animator", Scene.Make<Animator>("Locker"))
                .Set("smallLock", smallLock).Set("lockAudio", audio);
            var hand = Scene.Make<BoxCollider>("Hand");
            hand.gameObject.tag = "Hand";
            var elbow = Scene.Make<BoxCollider>("Elbow");
            EngineLoop.Run(1);

            // Only the first three wheels are set, so wheel 3 stays at zero and the hand's press
            // leaves the padlock on.
            float[] life = { 0f, 45f, 280f, 315f };
            for (int i = 0; i < 3; i++) wheels[i].transform.localEulerAngles = new Vector3(life[i], 0, 0);
            locker.SendMessage("OnTriggerEnter", hand);
            Assert.True(smallLock.activeSelf);

            wheels[3].transform.localEulerAngles = new Vector3(life[3], 0, 0);
            // With every wheel set, a collider without the Hand tag still does not open the
            // locker.
            locker.SendMessage("OnTriggerEnter", elbow);
            Assert.True(smallLock.activeSelf);
            locker.SendMessage("OnTriggerEnter", hand);
            // A press by the tagged hand with the right code hides the padlock and plays the
            // unlock sound.
            Assert.False(smallLock.activeSelf);
            Assert.True(audio.isPlaying);
        }

        [Fact]
        public void MansionDoorWithNoAudioSourceStillOpensAndMovesTheHintOnOnce()
        {
            var text = Scene.Make<TextMeshPro>("Hint text");
            var hints = Scene.Make<VXR.HintManager>("Hints")
                .Set("hints", new[] { "Find the key", "Enter the mansion" }).Set("hintTextBox", text);
            // No audio source is set on the door, so opening must succeed without one.
            var door = Scene.Make<FennoLin>("Mansion door")
                .Set("hintManager", hints).Set("doorRight", Scene.Object("Right door"));
            EngineLoop.Run(1);

            door.CheckKeyHole();
            // The second call leaves the hint where the first put it: one step on, index 1.
            door.CheckKeyHole();
            Assert.Equal("Enter the mansion", text.text);
            Assert.Equal(1, hints.Get<int>("currentHint"));
        }
    }
}
