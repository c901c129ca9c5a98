/*
 * Plays a generated MP4 and its WebVTT subtitles through the field-trip video components, with a
 * local HTTP server serving the test's data root. The media files are written under that root
 * first. Every component is then wired by hand under an inactive root, so none of them starts
 * before its references are set. Playback is started from inside the engine loop. The test watches
 * the time text, the subtitle lookup, the static watch-percentage event and the end event until
 * the clip finishes. The second test checks that the preview row still fills if its list became
 * ready while the row was switched off.
 */
using System.Collections.Generic;
using System.IO;
using ProgramServer;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: a field-trip video streamed from the media blob (VideoManagerVTT with its controls, VideoControllerVTT, and the
    // room sync that hears it start, NetworkSyncVTT): the controls show its length, the watched milestones are reported
    // as it plays, and it stops at its end.
    public class FieldTripVideoTests : EngineRun
    {
        /// <summary>
        /// The server is started fresh for each test instance, on port 0, and serves files from
        /// DataRoot.
        /// </summary>
        readonly StandInServer server;

        public FieldTripVideoTests()
        {
            server = StandInServer.Start(0, DataRoot);
            // Engine web requests made during the test go to this server's base URL instead of
            // their normal host.
            UnityWebRequest.ServerOverride = server.BaseUrl;
        }

        public override void Dispose()
        {
            // The override is cleared before the server stops, so no later request is sent to a
            // server that is already gone.
            UnityWebRequest.ServerOverride = null;
            server.Stop();
            base.Dispose();
        }

        // An MP4's boxes up to its movie header: the file type, then the movie box, whose header (version 0) gives the
        // duration in units of its timescale.
        static byte[] Mp4(int seconds)
        {
            // The file is 132 bytes: a 16-byte ftyp box followed by a 116-byte moov box.
            var file = new byte[16 + 116];
            // Writes a 32-bit value big-endian, most significant byte first, as MP4 box sizes and
            // fields are stored.
            void Put(int at, int value) { for (int i = 0; i < 4; i++) file[at + i] = (byte)(value >> (24 - 8 * i)); }
            void Tag(int at, string type) => System.Text.Encoding.ASCII.GetBytes(type).CopyTo(file, at);
            // The ftyp box holds its size, its type and the major brand. Its last four bytes, the
            // minor version, stay zero.
            Put(0, 16); Tag(4, "ftyp"); Tag(8, "isom");
            // 116 is the moov box's own 8-byte header plus the 108-byte mvhd box inside it.
            Put(16, 116); Tag(20, "moov");
            // The version/flags word and the creation and modification times that follow the
            // header are left zero. That zero version is what puts the timescale at offset 44 and
            // the duration at 48.
            Put(24, 108); Tag(28, "mvhd");
            // Timescale 1000 units a second, duration seconds × 1000. Mp4(12) stores 12000, and
            // 12000 / 1000 is the 12 seconds the controls later show as 0:12.
            Put(44, 1000); Put(48, seconds * 1000);
            return file;
        }

        [Fact]
        public void AStreamedVideoShowsItsLengthReportsWatchedMilestonesAndStopsAtItsEnd()
        {
            Directory.CreateDirectory(Path.Combine(DataRoot, "media/2D-Videos-New"));
            // The clip is stored under the database entry's id, reef, which is the id passed to
            // PlayVideo below.
            File.WriteAllBytes(Path.Combine(DataRoot, "media/2D-Videos-New/reef.mp4"), Mp4(12));
            // Its English subtitles give their cue times without hours, and one cue carries settings.
            Directory.CreateDirectory(Path.Combine(DataRoot, "media/360-Video-Subtitles"));
            // The cues, zero-based, are cue 0 from 1.0 to 4.5 s and cue 1 from 5.0 to 8.0 s.
            File.WriteAllText(Path.Combine(DataRoot, "media/360-Video-Subtitles/reef.en.vtt"),
                "WEBVTT\n\n00:01.000 --> 00:04.500 align:start\n- Coral grows slowly.\n\n00:05.000 --> 00:08.000\n- Fish shelter here.\n");

            var root = new GameObject("Global Traveler");
            // Kept inactive until every field below is set, so no component's Awake or OnEnable
            // sees a missing reference.
            root.SetActive(false);
            var database = CreatorRoom.Part<VideoDatabaseManagerVTT>(root, "Database");
            // Disabled so the database does not run its own start-up; its video list is assigned
            // directly on the next line.
            database.enabled = false;
            database.fullVideoDatabase = new VideoDatabaseVTT(new List<VideoVTT> { new VideoVTT { id = "reef", enTitle = "Coral Reef", tags = "2D" } });
            CreatorRoom.Part<MenuManager_FieldTripsVTT>(root, "Menu").videoDatabaseManager = database;
            var player = CreatorRoom.Part<MediaPlayer>(root, "Player");
            var controls = CreatorRoom.Part<VideoControllerVTT>(root, "Controls");
            controls.video = player;
            controls.timeText = CreatorRoom.Part<TextMeshProUGUI>(root, "Time");
            controls.videoSlider = CreatorRoom.Part<Image>(root, "Progress");
            controls.subtitleObject = new GameObject("Subtitles").transform;
            controls.ccToggle = CreatorRoom.Part<Toggle>(root, "Captions");
            controls.noSubMsg = new GameObject("No subtitles");
            // The end event is created here and flips the ended flag that the test waits on.
            controls.onVideoEndEvent = new UnityEngine.Events.UnityEvent();
            bool ended = false;
            controls.onVideoEndEvent.AddListener(() => ended = true);
            var videos = CreatorRoom.Part<VideoManagerVTT>(root, "Videos");
            videos.videoPlayer = player;
            videos.videoController = controls;
            videos.loadScreen = new GameObject("Loading");
            videos.renderer2D = new GameObject("Flat screen");
            videos.renderer360 = new GameObject("Sphere");
            videos.menusObject = new GameObject("Menus");
            videos.subtitlePivot = CreatorRoom.Part<ParentConstraint>(root, "Subtitle pivot");
            videos.ext = CreatorRoom.Part<GlobalTravelerExternalReferences>(root, "Scene");
            // The sync component's fields are set by name and point at the same database and video
            // manager as the rest of the hierarchy.
            CreatorRoom.Part<NetworkSyncVTT>(root, "Sync").With("videoDatabaseManagerVTT", database).With("videoManagerVTT", videos);
            root.SetActive(true);
            // Activating the root and running one step lets every component start with the wiring
            // in place.
            EngineLoop.Run(1);
            var milestones = new List<float>();
            System.Action<string, float> watched = (id, share) => milestones.Add(share);
            // watchPercentageEvent is static, so the handler is removed in the finally block.
            // Otherwise it would keep collecting into this test's list during other tests.
            VideoManagerVTT.watchPercentageEvent += watched;
            try
            {
                // PlayVideo is posted into the loop so that it runs on the engine's side. The
                // browser kind is passed as an int.
                EngineLoop.Post(() => videos.PlayVideo("reef", true, (int)VideoDatabaseManagerVTT.GTTBrowser.TwoDVideo, false));
                // The text gains the " / 0:12" suffix only once the duration has been read from
                // the served file.
                Assert.True(EngineLoop.RunUntil(() => controls.timeText.text.EndsWith(" / 0:12"), 600));
                // 6.0 s lies inside cue 1's span of 5.0 to 8.0 s, not in cue 0, which ends at 4.5
                // s.
                Assert.Equal(1, controls.GetSubtitleIndex(6.0));

                Assert.True(EngineLoop.RunUntil(() => ended, 1200));
                // Extra steps after the end, so any milestone reported late would still show up in
                // the list.
                EngineLoop.Run(60);
                // Exactly four shares arrive, in rising order, and none is reported for the full
                // length.
                Assert.Equal(new[] { 0.10f, 0.25f, 0.50f, 0.75f }, milestones);
                // At the end the elapsed time equals the length, and the progress image is
                // completely filled.
                Assert.Equal("0:12 / 0:12", controls.timeText.text);
                Assert.Equal(1f, controls.videoSlider.fillAmount);
            }
            finally { VideoManagerVTT.watchPercentageEvent -= watched; }
        }
    

        // The preview row (PreviewManager) waits for the video list and then shows a thumbnail for each video tagged
        // "Preview"; a row switched off while it waits does so when it is shown again.
        [Fact]
        public void APreviewRowSwitchedOffWhileTheListLoadsShowsItsThumbnailsWhenShownAgain()
        {
            var root = new GameObject("Global Traveler");
            root.SetActive(false);
            var database = CreatorRoom.Part<VideoDatabaseManagerVTT>(root, "Database");
            database.enabled = false;
            // Only reef carries the Preview tag; dunes must not get a thumbnail.
            database.fullVideoDatabase = new VideoDatabaseVTT(new List<VideoVTT>
            {
                new VideoVTT { id = "reef", enTitle = "Coral Reef", tags = "2D,Preview" },
                new VideoVTT { id = "dunes", enTitle = "Dunes", tags = "360" },
            });
            var menu = CreatorRoom.Part<MenuManager_FieldTripsVTT>(root, "Menu");
            menu.videoDatabaseManager = database;
            menu.Images = CreatorRoom.Part<VXRLGTTImages>(root, "Images");
            // The thumbnail is assembled with its image and both title texts and used as the
            // prefab. It sits outside the row, so the row search below does not count it.
            var thumbnail = CreatorRoom.Part<VideoThumbnailVTT>(root, "Thumbnail");
            thumbnail.thumbnail = CreatorRoom.Part<RawImage>(thumbnail.gameObject, "Image");
            thumbnail.title = CreatorRoom.Part<TextMeshProUGUI>(thumbnail.gameObject, "Title");
            thumbnail.titleArabic = CreatorRoom.Part<TextMeshProUGUI>(thumbnail.gameObject, "Arabic title");
            var previews = CreatorRoom.Part<PreviewManager>(root, "Preview row");
            // The row is the manager's own transform, so thumbnails are created as its children
            // and GetComponentsInChildren finds them.
            previews.row = previews.transform;
            previews.videoDatabaseManager = database;
            previews.thumbnailPrefab = thumbnail.gameObject;
            root.SetActive(true);
            // These steps run while isReady is still false, so the row is left waiting.
            EngineLoop.Run(5);

            previews.gameObject.SetActive(false);
            // The list becomes ready only while the row is inactive, so it does not react at that
            // point.
            database.isReady = true;
            EngineLoop.Run(5);
            previews.gameObject.SetActive(true);
            // Once the row is shown again, it builds from the ready list.
            EngineLoop.Run(5);
            var shown = previews.GetComponentsInChildren<VideoThumbnailVTT>();
            Assert.Single(shown);
            // The single thumbnail shows reef's English title.
            Assert.Equal("Coral Reef", shown[0].title.text);
        }
    }
}
