/*
 * Runs the fertilization loop in an offline Photon room. Audio, settings, the local player,
 * transcript, subtitle controller, pill bottle and first quiz are all built in code, with the loop
 * manager created last and pointed at the others. The test raises the loop's private scriptable
 * events by reflection, in story order. It then checks the transcript entries, the pill bottle's
 * activation and the quiz panel's fade-in. Own fills a component's empty serialized private
 * fields, so it can run without scene assets.
 */
using System.Reflection;
using Gasimo.Subtitles;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the fertilization journey's loop, from the start in the birthing room to the first quiz:
    // the narration plays, each step reaches the transcript, the pill bottle is shown, the quiz opens.
    public class FertilizationLoopTests : EngineRun
    {
        // The loop's own references as the scene wires them: every scriptable event an asset, every
        // component the loop only listens to on an object of its own (not started), arrays empty.
        static T Own<T>(T target) where T : Component
        {
            // Only private instance fields marked SerializeField that are still null are filled. A
            // ScriptableEvent gets a new asset, an array gets an empty array of its element type,
            // and a MonoBehaviour type gets a component on a new inactive object named after the
            // field. Fields of any other type stay null.
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.GetValue(target) == null && f.GetCustomAttribute<SerializeField>() != null)
                {
                    if (f.FieldType == typeof(ScriptableEvent)) f.SetValue(target, ScriptableObject.CreateInstance<ScriptableEvent>());
                    else if (f.FieldType.IsArray) f.SetValue(target, System.Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (typeof(MonoBehaviour).IsAssignableFrom(f.FieldType))
                    {
                        var idle = new GameObject(f.Name);
                        // The holder object is inactive before AddComponent, so Unity doesn't run
                        // the listened-to component's Awake or Start.
                        idle.SetActive(false);
                        f.SetValue(target, idle.AddComponent(f.FieldType));
                    }
                }
            return target;
        }

        /// <summary>
        /// Each step is a subtitle asset holding the full message the transcript is expected to
        /// show.
        /// </summary>
        static FertilizationSubtitleSO Step(string text)
        {
            var so = ScriptableObject.CreateInstance<FertilizationSubtitleSO>();
            so.subtitleFullMessage = text;
            return so;
        }

        [Fact]
        public void NarrationRunsFromTheBirthingRoomToTheFirstQuizIntoTheTranscript()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            var audio = new GameObject("Audio").AddComponent<BrabeMex.Startup.VXRLAudioManager>();
            audio.audioMixer = new UnityEngine.Audio.AudioMixer();
            // One new mixer group is shared by all six audio manager group fields.
            audio.masterGroup = audio.musicGroup = audio.aiGroup = audio.mediaTabletGroup = audio.playerGroup = audio.otherGroup = new UnityEngine.Audio.AudioMixerGroup();
            new GameObject("Settings").AddComponent<BrabeMex.Startup.VXRSettingsManager>();
            var player = new GameObject("Local player");
            // The player stays inactive while Own fills its fields, then activates with them all
            // set.
            player.SetActive(false);
            Own(player.AddComponent<LocalPlayerManager>().Wire());
            player.SetActive(true);
            // The entry prefab has a RectTransform; entries are later found as children of the
            // transcript.
            var entryPrefab = new GameObject("Entry prefab", typeof(RectTransform)).AddComponent<FertilizationTranscriptEntry>().Wire();
            var transcript = new GameObject("Transcript").AddComponent<FertilizationTranscript>()
                .With("transcriptEntryPrefab", entryPrefab.gameObject).Wire();
            // Two subtitle sequences are paired with two steps, and two music sources are
            // supplied.
            var subtitles = new GameObject("Subtitles").AddComponent<SubtitleController>()
                .With("subtitles", new[] { ScriptableObject.CreateInstance<SubtitleSequenceData>(), ScriptableObject.CreateInstance<SubtitleSequenceData>() })
                .With("subtitleSOs", new[] { Step("Welcome to the birthing room."), Step("Take the pill from the bottle.") })
                .With("transcript", transcript)
                .With("locationManager", new GameObject("Location").AddComponent<FertilizationLocationManager>().Wire())
                .With("musicAudioSources", new[] { new GameObject("Music 1").AddComponent<AudioSource>(), new GameObject("Music 2").AddComponent<AudioSource>() })
                .Wire();
            var pillBottle = Own(new GameObject("Pill bottle").AddComponent<FertilizationPillBottle>().Wire());
            pillBottle.gameObject.AddComponent<Autohand.Grabbable>();
            // The bottle starts hidden; the activate event is expected to show it.
            pillBottle.gameObject.SetActive(false);
            var quiz = new GameObject("Quiz one").AddComponent<FertilizationQuiz>()
                .With("incorrectAnswerSubtitleSO", Step("Try again.")).Wire();
            var loop = Own(new GameObject("Loop").AddComponent<FertilizationGameLoopManager>()
                .With("subtitleController", subtitles).With("pillBottle", pillBottle).With("quizOne", quiz).Wire());
            // Reads a private ScriptableEvent field of the loop by its name and raises it.
            void Event(string name) => ((ScriptableEvent)typeof(FertilizationGameLoopManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loop)).Raise();
            // Collects the text of every transcript entry, inactive ones included, in hierarchy
            // order.
            string[] Shown() => System.Array.ConvertAll(transcript.GetComponentsInChildren<FertilizationTranscriptEntry>(true), e => e.GetComponentInChildren<TextMeshProUGUI>(true).text);

            // After 5 × 60 + 2 frames, only the first step is expected in the transcript.
            EngineLoop.Run(60 * 5 + 2);
            Assert.Equal(new[] { "Welcome to the birthing room." }, Shown());

            // Finishing the first subtitle is expected to let the second step reach the transcript
            // after the same wait.
            Event("onFirstSubtitleFinishedEvent");
            EngineLoop.Run(60 * 5 + 2);
            Assert.Equal(new[] { "Welcome to the birthing room.", "Take the pill from the bottle." }, Shown());

            Event("activatePillBottleEvent");
            Assert.True(pillBottle.gameObject.activeSelf);

            // The quiz's private quizParent is hidden until the ready event; 60 frames later it
            // must be active with its CanvasGroup fully opaque.
            var quizParent = (GameObject)typeof(FertilizationQuiz).GetField("quizParent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(quiz);
            Assert.False(quizParent.activeSelf);
            Event("onQuizOneReadyEvent");
            EngineLoop.Run(60);
            Assert.True(quizParent.activeSelf);
            Assert.Equal(1f, quizParent.GetComponent<CanvasGroup>().alpha, 3);
        }
    }
}
