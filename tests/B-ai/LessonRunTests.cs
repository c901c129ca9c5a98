using System.Collections.Generic;
using System.IO;
using AIPlayer;
using ProgramServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Program.Tests.B_ai
{
    // A lesson's run: its spoken nodes play in turn with the timeline, a pause holds the speech where it was, a seek on the
    // timeline plays the node it falls in from the matching point, and the end opens the rating panel; a pause node holds the
    // lesson until its Continue button; a rating is posted for the experience.
    public class LessonRunTests : AiRun
    {
        LessonManager lesson;
        AudioSource voice;
        TimelineSlider timeline;
        LessonRatingManager rating;
        GameObject ratingPanel;
        LessonTabletManager tablet;

        static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go.AddComponent<T>();
        }

        void Scene(string experienceId)
        {
            var root = new GameObject("Lesson");
            root.SetActive(false);
            Set(Add<ExperienceDeserializer>(root, "Experience"), "_experienceId", experienceId);
            var audio = Add<AudioController>(root, "Voice");
            voice = audio.audioSource = audio.gameObject.AddComponent<AudioSource>();
            timeline = Add<Slider>(root, "Timeline").gameObject.AddComponent<TimelineSlider>();
            timeline.totalTimeTracker = Add<TextMeshProUGUI>(root, "Time");
            var link = Add<LessonManagerLink>(root, "Link");
            link.timelineSlider = timeline;
            link.homeButton = Add<Button>(root, "Home");
            link.subtitleImage = Add<Image>(root, "Subtitles");
            lesson = Add<LessonManager>(root, "Manager");
            lesson.timelineSlider = timeline;
            rating = Add<LessonRatingManager>(root, "Rating");
            ratingPanel = rating.ratingParent = new GameObject("Panel");
            ratingPanel.SetActive(false);
            rating.confirmButton = new GameObject("Confirm");
            rating.skipButton = new GameObject("Skip");
            rating.stars = new List<Image> { Add<Image>(root, "Star1"), Add<Image>(root, "Star2"), Add<Image>(root, "Star3") };
            rating.fullStarColor = Color.yellow;
            rating.emptyStarColor = Color.gray;
            Add<LessonAnchorManager>(root, "Anchors").whiteboardAnchor = new ExperienceAnchorPoint { point = new GameObject("Board").transform };
            tablet = Add<LessonTabletManager>(root, "Tablet");
            tablet.pauseEventParent = new GameObject("Pauses").transform;
            tablet.imageObjectAnchor = new GameObject("Images").transform;
            tablet.videoObjectAnchor = new GameObject("Videos").transform;
            Set(tablet, "cycleButtonsParent", new GameObject("Cycle"));
            Set(tablet, "minimizeAnimator", tablet.gameObject.AddComponent<Animator>());
            root.SetActive(true);
            EngineLoop.Run(1);
        }

        // A spoken node as the lesson deserializer adds it, with its place on the timeline as ConfigureTimeline sets it.
        LessonNode Speech(int index, float seconds, float startValue)
        {
            var node = new LessonNode(index, LessonNode.LessonNodeType.Dialogue, null, false, false, 0, "Line " + index);
            node.SetSpeechClip(AudioClip.Create("Lesson Audio " + index, (int)(seconds * 8000), 1, 8000, false));
            node.startValue = startValue;
            lesson.AddNodeToLesson(node);
            return node;
        }

        [Fact]
        public void LessonPlaysPausesResumesSeeksAndEndsWithTheRatingPanel()
        {
            Scene("L1");
            var first = Speech(0, 4f, 0f);
            var second = Speech(1, 6f, 0.4f);
            timeline.SetTotalDuration(10f);
            var switched = new List<int>();
            lesson.OnNodeSwitched.AddListener(switched.Add);

            lesson.StartLesson();
            Assert.True(Until(() => voice.isPlaying, 600));
            Assert.Same(first.speechClip, voice.clip);
            EngineLoop.Run(60);

            lesson.PauseLesson(userPause: true);
            Assert.False(voice.isPlaying);
            EngineLoop.Run(120);
            Assert.False(voice.isPlaying);
            lesson.ResumeLesson(userResume: true);
            Assert.True(voice.isPlaying);
            Assert.Equal(1f, voice.time, 1);

            // 0.7 falls in the second node (0.4 to the end), halfway: its 6 s clip plays from 3 s.
            timeline.SetTimelineValue(0.7f);
            Assert.Equal(new[] { 1 }, switched);
            EngineLoop.Run(1);
            Assert.Same(second.speechClip, voice.clip);
            Assert.Equal(3f, voice.time, 1);

            Assert.True(Until(() => ratingPanel.activeSelf, 600));
            Assert.False(voice.isPlaying);
        }

        [Fact]
        public void APauseNodeHoldsTheLessonUntilItsContinueButton()
        {
            Scene("L1");
            Speech(0, 1f, 0f);
            var bubble = new GameObject("Pause");
            bubble.SetActive(false);
            var pause = bubble.AddComponent<LessonPauseNode>();
            pause.resumeButton = new GameObject("Continue").AddComponent<Button>();
            lesson.AddNodeToLesson(new LessonNode(1, LessonNode.LessonNodeType.Pause, bubble, true, false));
            var after = Speech(2, 1f, 0.5f);
            timeline.SetTotalDuration(2f);

            lesson.StartLesson();
            Assert.True(Until(() => bubble.activeSelf, 600));
            EngineLoop.Run(120);
            Assert.False(voice.isPlaying);
            Assert.False(ratingPanel.activeSelf);

            OnLoop(pause.resumeButton.onClick.Invoke);
            Assert.False(bubble.activeSelf);
            Assert.True(Until(() => voice.isPlaying, 600));
            Assert.Same(after.speechClip, voice.clip);
            Assert.True(Until(() => ratingPanel.activeSelf, 600));
        }

        [Fact]
        public void AVideoNodePlaysOnTheTabletAndItsContinueResumesTheLesson()
        {
            Scene("L1");
            Speech(0, 1f, 0f);
            var clip = new GameObject("Video event");
            var video = clip.AddComponent<LessonVideo>();
            video.videoCanvas = new GameObject("Screen");
            video.video = clip.AddComponent<VideoPlayer>();
            video.continueButton = new GameObject("Continue");
            video.SetVideo("file:///heart.mp4", false, 1);
            clip.SetActive(false);
            lesson.AddNodeToLesson(new LessonNode(1, LessonNode.LessonNodeType.Video, clip, true, false));
            tablet.CreateNewVideoObject(clip, 1);
            var after = Speech(2, 1f, 0.5f);
            timeline.SetTotalDuration(2f);

            lesson.StartLesson();
            Assert.True(Until(() => clip.activeSelf && video.video.isPlaying, 600));
            Assert.Same(tablet.videoObjectAnchor, clip.transform.parent);
            Assert.False(video.continueButton.activeSelf);
            EngineLoop.Run(60);
            Assert.False(voice.isPlaying);

            OnLoop(video.ResumeLesson);
            Assert.False(clip.activeSelf);
            Assert.True(tablet.imageObjectAnchor.gameObject.activeSelf);
            Assert.True(Until(() => voice.isPlaying, 600));
            Assert.Same(after.speechClip, voice.clip);
        }

        // An image as the lesson's image prefabs hold it: the picture with its frame, or the tablet's numbered copy.
        static LessonImage Picture(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var image = go.AddComponent<LessonImage>();
            image.imageRef = go.AddComponent<RawImage>();
            image.aspectFitter = go.AddComponent<AspectRatioFitter>();
            image.numberTextObj = go.AddComponent<TextMeshProUGUI>();
            return image;
        }

        [Fact]
        public void AnImageNodeShowsItsPictureOnTheBoardAndTheTablet()
        {
            Directory.CreateDirectory(Path.Combine(DataRoot, "lessons/L1/resources"));
            File.WriteAllBytes(Path.Combine(DataRoot, "lessons/L1/resources/heart.png"), new Texture2D(8, 4).EncodeToPNG());
            Scene("L1");
            new GameObject("Downloader").AddComponent<ExperienceAssetDownloader>();
            var account = new GameObject("Account");
            account.SetActive(false);
            account.AddComponent<BrabeMex.Startup.VXRAccount>().apiKey = new ApiKey { token = "tok" };
            account.GetComponent<BrabeMex.Startup.VXRAccount>().enabled = false;
            account.SetActive(true);
            Speech(0, 1f, 0f);
            Set(tablet, "imageLessonObjectPrefab", Picture("Tablet image").gameObject);
            var board = Picture("Board image");
            board.SetImageId("heart");
            lesson.AddNodeToLesson(new LessonNode(1, LessonNode.LessonNodeType.Image, board.gameObject, false, false));
            tablet.CreateNewImageObject(1, "heart");
            GameObject onTablet = tablet.imageObjectAnchor.GetChild(0).gameObject;
            Assert.Equal("Image_1", onTablet.name);
            Assert.Equal("1.", onTablet.GetComponent<LessonImage>().numberTextObj.text);

            lesson.StartLesson();
            Assert.True(Until(() => board.gameObject.activeSelf, 600));
            Assert.Same(LessonAnchorManager.Instance.whiteboardAnchor.point, board.transform.parent);
            Assert.True(onTablet.activeSelf);
            Assert.True(Until(() => board.imageRef.texture != null));
            Assert.Equal(2f, board.aspectFitter.aspectRatio);
        }

        [Fact]
        public void RatingIsPostedForTheExperienceAndThePanelResets()
        {
            Scene("L7");
            rating.ShowRatingPanel();
            rating.SetRating(1);
            rating.HoverRating(2);
            Assert.Equal(Color.yellow, rating.stars[1].color);
            Assert.Equal(Color.gray, rating.stars[2].color);
            Assert.True(rating.confirmButton.activeSelf);

            OnLoop(rating.ConfirmRating);
            Assert.True(Until(() => !ratingPanel.activeSelf));
            Assert.Equal(new[] { "L7:1.0" }, RoutesLessons.Ratings(Server));
            Assert.Equal(Color.gray, rating.stars[0].color);
            Assert.False(rating.confirmButton.activeSelf);
        }
    }
}
