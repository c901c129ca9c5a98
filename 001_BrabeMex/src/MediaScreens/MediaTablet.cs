/*
 * A shared in-room media tablet. The player holding the "baton" picks a file from their account
 * listing, previews it locally, and casts it to everyone through named telegrams sent over Photon.
 * Nearly all state is static: the selection, the cast, the baton holder, playback, mute and ratio.
 * Every tablet instance and MediaTabletPlayer therefore read the same values, and Update only
 * redraws the UI from them each frame. Local button handlers change that state and send telegrams,
 * and the static handlers registered in RegisterTelegrams apply the same change on receivers and
 * raise the static events. RegisterTelegrams must run before any telegram arrives.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estrada.Localization.Runtime.Extension;
using ExitGames.Client.Photon;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UI.Core;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.MediaScreens;
using BrabeMex.Startup;
using static SELSABEXTools;
using MediaScreens;

namespace MediaScreens
{
    /// <summary>
    /// Uses photonView and the Photon room callbacks from VXRLCallbacksPun. Only the owning client
    /// (photonView.IsMine) gets the working sections; every other client sees notMineSection with
    /// the owner's name.
    /// </summary>
    public class MediaTablet : VXRLCallbacksPun
    {
        /// <summary>
        /// These values cross the network as ints in cast_media and late_join and are cast back on
        /// arrival, so the numbers must agree on every client. Audio and AudioMPEG share one
        /// download and playback path everywhere in this class.
        /// </summary>
        public enum MediaType
        {
            None = 0,
            Image = 1,
            Video = 2,
            Pdf = 3,
            Gif = 4,
            Audio = 5,
            AudioMPEG = 6
        }

        #region EVENTS

        /// <summary>
        /// Carries the actor number of the new baton holder. It is raised by the give_baton and
        /// relinquish_baton handlers, and every enabled tablet handles it in HandleBatonUpdate.
        /// </summary>
        public static event Action<int> OnBatonUpdated;
        /// <summary>
        /// The cast events fire from DownloadAndCast only after the media has downloaded or been
        /// prepared, on each client that received cast_media.
        /// </summary>
        public static event Action OnImageCast;
        public static event Action OnVideoCast;
        public static event Action OnAudioCast;
        public static event Action OnPdfCast;
        public static event Action OnGifCast;
        /// <summary>
        /// Raised by the clear_media handler after the cast (and optionally the selection) has been
        /// reset.
        /// </summary>
        public static event Action OnMediaCleared;
        public static event Action OnPdfPageChanged;
        public static event Action<bool> OnDynamicRatioToggle; // true == locked, false == dynamic

        #endregion

        #region INTERFACE

        [SerializeField] private Button previewButton;
        [SerializeField] private Button fileListButton;
        [SerializeField] private Button castingButton;
        [SerializeField] private Button batonButton1;
        /// <summary>
        /// This one is a GameObject rather than a Button, so Start hides it for non-masters, while
        /// batonButton1 is only made non-interactable.
        /// </summary>
        [SerializeField] private GameObject batonButton2;
        [SerializeField] private GameObject loadingIndicator;
        /// <summary>
        /// These three sections never show together: Update shows notMineSection to non-owners,
        /// noBatonSection to the owner without the baton, and mainSection to the owner holding it.
        /// </summary>
        [SerializeField] private GameObject notMineSection;
        [SerializeField] private GameObject noBatonSection;
        [SerializeField] private GameObject mainSection;
        [SerializeField] private TextMeshProUGUI ownerText;
        [SerializeField] private TextMeshProUGUI castingText;

        #endregion

        #region UI: Sprites

        /// <summary>
        /// Each sprite pair is chosen by SmartSetSprite in Update from one flag. The first of the
        /// pair is used when the flag is true.
        /// </summary>
        [Header("Sprites"), SerializeField] private Sprite isCastingSprite;
        [SerializeField] private Sprite notCastingSprite;
        [SerializeField] private Sprite playSprite;
        [SerializeField] private Sprite pauseSprite;
        [SerializeField] private Sprite mutedSprite;
        [SerializeField] private Sprite unmutedSprite;
        [SerializeField] private Sprite ratioCondenseSprite;
        [SerializeField] private Sprite ratioExpandSprite;

        #endregion

        #region UI: Casting

        [Header("Casting"), SerializeField] private GameObject previewTab;
        /// <summary>
        /// Shows the selected media on this tablet before and during casting. It is cleared on
        /// disable, on every baton change, and before each new file is loaded.
        /// </summary>
        [SerializeField] private MediaScreen previewScreen;
        [SerializeField] private GameObject castingTutorial;

        #endregion

        #region UI: File List

        [Header("File List"), SerializeField] private GameObject fileListTab;
        /// <summary>
        /// One clone of this prefab is made per listed file, in the grid that matches its MIME
        /// type. GIFs go into imageFileGrid alongside still images.
        /// </summary>
        [SerializeField] private GameObject fileListingPrefab;
        [SerializeField] private GameObject fileListingScrollView;

        [SerializeField] private RectTransform imageFileGrid;
        [SerializeField] private RectTransform audioFileGrid;
        [SerializeField] private RectTransform videoFileGrid;
        [SerializeField] private RectTransform pdfFileGrid;

        [SerializeField] private GameObject noResultsMessage;
        /// <summary>
        /// Update disables this button while Reloading or Loading, and ReloadFilesButton also
        /// refuses to start a second reload.
        /// </summary>
        [SerializeField] private Button reloadButton;

        #endregion

        #region UI: Baton Passing

        /// <summary>
        /// UpdatePlayerList clones this once per room player, but only on the master client.
        /// </summary>
        [Header("Baton Passing"), SerializeField] private GameObject playerListingPrefab;
        [SerializeField] private RectTransform playerListingContainer;

        #endregion

        #region UI: Player Controls

        [Header("Player Controls")]
        [SerializeField] private Image videoPlayButton;
        [SerializeField] private Image videoMuteButton;
        /// <summary>
        /// The scrubbers hold a 0 to 1 fraction of the media length, written each frame by
        /// UpdateMediaTime.
        /// </summary>
        [SerializeField] private Slider videoTimeScrubber;
        [SerializeField] private TextMeshProUGUI videoTimeCurrent;
        [SerializeField] private TextMeshProUGUI videoTimeTotal;

        [SerializeField] private Image audioPlayButton;
        [SerializeField] private Image audioMuteButton;
        [SerializeField] private Slider audioTimeScrubber;
        [SerializeField] private TextMeshProUGUI audioTimeCurrent;
        [SerializeField] private TextMeshProUGUI audioTimeTotal;

        /// <summary>
        /// The image, PDF and GIF ratio buttons all reflect the single IsRatioLocked flag.
        /// </summary>
        [SerializeField] private Button imageRatioButton;

        [SerializeField] private Button pdfRatioButton;
        [SerializeField] private TextMeshProUGUI pdfPageNumberText;

        [SerializeField] private Button gifRatioButton;
        [SerializeField] private Image gifPlayButton;

        #endregion

        /// <summary>
        /// Highlight colour for the casting button and for whichever tab button is active; inactive
        /// ones are white.
        /// </summary>
        private readonly Color _vxrlPurple = new Color(0.81f, 0.76f, 1f);

        #region STATIC VARIABLES

        /// <summary>
        /// Set only by the owning tablet in Start. ShouldAbort and LateJoinStaticRPC use it to
        /// reach the preview screen and casting text from static code.
        /// </summary>
        public static MediaTablet Instance;
        /// <summary>
        /// Guards RegisterTelegrams so each telegram name is registered once until ClearStatics or
        /// InvalidateAndRegisterTelegrams clears it.
        /// </summary>
        private static bool _telegramsRegistered;
        public static bool HasBaton { get; private set; }
        /// <summary>
        /// Reloading spans a fetch and file-list rebuild in ReloadFilesButton. Loading spans the
        /// download after a file is clicked; OnDisable also clears it.
        /// </summary>
        public static bool Reloading { get; private set; }
        public static bool Loading { get; private set; }
        /// <summary>
        /// The selected media is what this client previews, while the casted media is what was last
        /// cast successfully to the room. DownloadAndCast compares a link with both to decide
        /// whether it must download again.
        /// </summary>
        public static string SelectedMediaLink { get; private set; } = string.Empty;
        public static MediaType SelectedMediaType { get; private set; } = MediaType.None;
        public static string CastedMediaLink { get; private set; } = string.Empty;
        public static MediaType CastedMediaType { get; private set; } = MediaType.None;
        public static Player WhoHasBaton { get; private set; }
        public static bool IsCasting { get; private set; }
        /// <summary>
        /// Playing, muted and ratio-locked are room-wide flags. They are sent to late joiners in
        /// one late_join telegram.
        /// </summary>
        public static bool IsPlayingMedia { get; private set; }
        public static bool IsMuted { get; private set; }
        public static bool IsRatioLocked { get; private set; }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// Because these values are static they outlive any single tablet, so this resets them
        /// together, including the registration flag, so that RegisterTelegrams will register
        /// again. Instance, Loading and Reloading are left as they are.
        /// </summary>
        public static void ClearStatics()
        {
            IsCasting = false;
            HasBaton = false;
            SelectedMediaType = MediaType.None;
            SelectedMediaLink = string.Empty;
            CastedMediaType = MediaType.None;
            CastedMediaLink = string.Empty;
            WhoHasBaton = null;
            IsRatioLocked = false;
            IsMuted = false;
            IsPlayingMedia = false;
            _telegramsRegistered = false;
        }

        /// <summary>
        /// Takes in an active state and only updates the gameObject if the state needs to change
        /// </summary>
        private static void SmartSetActive(GameObject target, bool active)
        {
            if (target.activeSelf == active) return;
            target.SetActive(active);
        }

        /// <summary>
        /// Takes in an active state and only updates the button if the interactable state needs to change
        /// </summary>
        private static void SmartSetInteractable(Button button, bool interactable)
        {
            if (button.interactable == interactable) return;
            button.interactable = interactable;
        }

        /// <summary>
        /// Shows spriteA when setA is true and spriteB otherwise, and returns early if the image
        /// already shows the wanted sprite. SmartSetImageColor follows the same rule with two
        /// colours.
        /// </summary>
        private static void SmartSetSprite(Image image, Sprite spriteA, Sprite spriteB, bool setA)
        {
            if (image.sprite == spriteA && setA) return;
            if (image.sprite == spriteB && !setA) return;
            image.sprite = setA ? spriteA : spriteB;
        }

        private static void SmartSetImageColor(Image image, Color colorA, Color colorB, bool setA)
        {
            if (image.color == colorA && setA) return;
            if (image.color == colorB && !setA) return;
            image.color = setA ? colorA : colorB;
        }

        #endregion

        private void Start()
        {
            if (photonView.IsMine)
            {
                // Only the owner's tablet becomes Instance and may claim the baton.
                Instance = this;
                // If no one has the baton, and we are the master client (which often happens on late joins)
                // we take the baton ourselves.
                if (PhotonNetwork.IsMasterClient && WhoHasBaton == null)
                {
                    HasBaton = true;
                    WhoHasBaton = PhotonNetwork.MasterClient;
                }
            }

            // Every client fills in the owner's name, since non-owners are the ones shown this
            // text.
            VXRLTranslationHandler.TranslateImmediate(ownerText, "vxrltool_media_not_yours_dynamic",
                photonView.Owner.NickName);

            // Skipped while nobody holds the baton. HandleBatonUpdate and LateJoinStaticRPC fill
            // it in once a holder is known.
            if (WhoHasBaton != null)
                VXRLTranslationHandler.TranslateImmediate(castingText, "vxrltool_media_no_permission_dynamic",
                    WhoHasBaton.NickName);
            
            // Only the master client may open the baton list. Others see the first button disabled
            // and the second hidden.
            batonButton1.interactable = PhotonNetwork.IsMasterClient;
            batonButton2.SetActive(PhotonNetwork.IsMasterClient);

            // The rest of setup only matters on the owner's tablet.
            if (!photonView.IsMine) return;

            // Sets the page label from any PDF already loaded, or blanks it when there is none.
            UpdatePdfPageNumber();

            // Populate file list if we don't have a selected file
            if (SelectedMediaType != MediaType.None) return;
            // FileListTab returns at once unless the local player owns this tablet and holds the
            // baton.
            FileListTab();
        }

        /// <summary>
        /// A pure redraw from the static state on every frame. Each call goes through a Smart
        /// helper, so an unchanged flag causes no property writes.
        /// </summary>
        private void Update()
        {
            var mine = photonView.IsMine;
            SmartSetActive(notMineSection, !mine);
            SmartSetActive(noBatonSection, mine && !HasBaton);
            SmartSetActive(mainSection, mine && HasBaton);
            // Show the casting tutorial while nothing is selected and nothing is loading.
            SmartSetActive(castingTutorial, SelectedMediaType == MediaType.None && !Loading);
            // If we're Loading or Reloading the Files, activate the Loading symbol.
            SmartSetActive(loadingIndicator, Reloading || Loading);
            // If we're Loading or Reloading the Files, we shouldn't be allowed to hit the refresh button.
            SmartSetInteractable(reloadButton, !Reloading && !Loading);
            // If we're Loading or Reloading the Files, we shouldn't be allowed to hop into the File List panel.
            SmartSetInteractable(fileListButton, !Reloading && !Loading);
            // If we're Loading or Reloading the Files, we shouldn't be allowed to hop into the Preview panel.
            SmartSetInteractable(previewButton, !Reloading && !Loading);
            // If we're Loading or Reloading the Files or no Media is cued, we shouldn't be allowed to attempt to stream.
            SmartSetInteractable(castingButton, !Reloading && !Loading && SelectedMediaType != MediaType.None);
            // Swap between the Listening/Looking sprites when we're not streaming/streaming the cued Media.
            SmartSetSprite(castingButton.image, isCastingSprite, notCastingSprite, IsCasting);
            // Swap between the ratio locking sprites.
            SmartSetSprite(imageRatioButton.image, ratioCondenseSprite, ratioExpandSprite, IsRatioLocked);
            // The three ratio buttons read the same flag, so they always show the same sprite.
            SmartSetSprite(pdfRatioButton.image, ratioCondenseSprite, ratioExpandSprite, IsRatioLocked);
            SmartSetSprite(gifRatioButton.image, ratioCondenseSprite, ratioExpandSprite, IsRatioLocked);
            // Swap between the playback sprites.
            SmartSetSprite(gifPlayButton, pauseSprite, playSprite, IsPlayingMedia);
            // GIF, video and audio play buttons all share IsPlayingMedia, which describes whatever
            // media is selected.
            SmartSetSprite(videoPlayButton, pauseSprite, playSprite, IsPlayingMedia);
            // Swap between the Mute sprites.
            SmartSetSprite(videoMuteButton, mutedSprite, unmutedSprite, IsMuted);
            // Swap between the playback sprites.
            SmartSetSprite(audioPlayButton, pauseSprite, playSprite, IsPlayingMedia);
            // Swap between the Mute sprites.
            SmartSetSprite(audioMuteButton, mutedSprite, unmutedSprite, IsMuted);
            // Adapt the casting button color based on whether it's active.
            SmartSetImageColor(castingButton.image, _vxrlPurple, Color.white, IsCasting);
            // Adapt the preview screen button color based on whether it's active.
            SmartSetImageColor(previewButton.image, _vxrlPurple, Color.white, previewTab.activeInHierarchy);
            // Adapt the file list button color based on whether it's active.
            SmartSetImageColor(fileListButton.image, _vxrlPurple, Color.white, fileListTab.activeInHierarchy);
            // Adapt the baton passing button color based on whether it's active.
            SmartSetImageColor(batonButton1.image, _vxrlPurple, Color.white, playerListingContainer.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Refreshes the scrubber and time labels each frame. UpdateMediaTime returns at once
        /// unless video or audio is selected.
        /// </summary>
        private void LateUpdate()
        {
            UpdateMediaTime();
        }

        /// <summary>
        /// Chooses the video or audio control set from SelectedMediaType, then sets the slider to
        /// time divided by length and writes both labels.
        /// </summary>
        private void UpdateMediaTime()
        {
            Slider timeSlider;
            TextMeshProUGUI currentTime, totalTime;

            switch (SelectedMediaType)
            {
                // We are in video playback mode.
                case MediaType.Video:
                    timeSlider = videoTimeScrubber;
                    currentTime = videoTimeCurrent;
                    totalTime = videoTimeTotal;
                    break;

                // We are in audio playback mode.
                case MediaType.Audio:
                case MediaType.AudioMPEG:
                    timeSlider = audioTimeScrubber;
                    currentTime = audioTimeCurrent;
                    totalTime = audioTimeTotal;
                    break;

                // For all other modes, don't update the UI.
                default:
                    return;
            } 

            // Update the time slider.
            var value = MediaTabletPlayer.GetMediaTime / MediaTabletPlayer.GetMediaLength;
            // With no media prepared the length is 0, so the division gives infinity (t/0) or NaN
            // (0/0), and the slider falls back to 0.
            if (double.IsInfinity(value) || double.IsNaN(value))
                value = 0;

            // SetValueWithoutNotify keeps the slider's onValueChanged listeners from firing on
            // this per-frame write.
            timeSlider.SetValueWithoutNotify((float) value);

            // Elapsed time comes back from the slider value rather than the raw time, floored to
            // whole seconds. For example, 0.25 of a 130.6 s file is 32.65 s, which floors to 32
            // and shows as 00:00:32.
            var elapsed = TimeSpan.FromSeconds(Mathf.FloorToInt((float) (timeSlider.value * MediaTabletPlayer.GetMediaLength)));
            var length = TimeSpan.FromSeconds(Mathf.FloorToInt((float) MediaTabletPlayer.GetMediaLength));

            // The hh part is the hours component of the TimeSpan without days, so 3725 s shows as
            // 01:02:05.
            currentTime.text = string.Format("{0:hh\\:mm\\:ss}", elapsed);
            totalTime.text = string.Format("{0:hh\\:mm\\:ss}", length);
        }

        /// <summary>
        /// Wires the PDF and baton handlers and rebuilds the preview from the current selection,
        /// since OnDisable cleared the preview screen.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

            // Set the UI events for PDF and Batons
            OnPdfCast += UpdatePdfPageNumber;
            OnPdfPageChanged += UpdatePdfPageNumber;
            OnBatonUpdated += HandleBatonUpdate;

            // If we're currently casting, and we just enabled, populate the preview screen with the proper item.
            switch (SelectedMediaType)
            {
                case MediaType.Video:
                    previewScreen.SetVideo();
                    break;
                case MediaType.Image:
                    previewScreen.SetImage();
                    break;
                case MediaType.AudioMPEG:
                case MediaType.Audio:
                    previewScreen.SetAudio();
                    break;
                case MediaType.Pdf:
                    previewScreen.SetPdf();
                    break;
                case MediaType.Gif:
                    previewScreen.SetGif();
                    break;
                case MediaType.None:
                default:
                    previewScreen.ClearMedia();
                    break;
            }

            // Brings the preview in line with the ratio flag, which may have changed while this
            // tablet was disabled.
            previewScreen.ToggleAspectRatio(IsRatioLocked);
            // PreviewTab does nothing unless the local player holds the baton.
            PreviewTab(); // Automatically make preview screen active
        }

        /// <summary>
        /// Clears the preview, undoes a half-finished selection, and detaches from the static
        /// events.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            previewScreen.ClearMedia();

            // If the shared tablet is closed while it is currently loading a new selected item, then revert
            // it back to what it was before.
            if (Loading)
            {
                // If a cast is running, clear_media goes to every client, including this one, and
                // clears both cast and selection there. Otherwise only this client's selection is
                // dropped.
                if (IsCasting)
                    CastSetFalse(true);
                else
                {
                    SelectedMediaLink = string.Empty;
                    SelectedMediaType = MediaType.None;
                }

                Loading = false;
            }

            // The events are static and keep a reference to each subscribed instance, so these
            // removals mirror OnEnable exactly.
            OnPdfCast -= UpdatePdfPageNumber;
            OnPdfPageChanged -= UpdatePdfPageNumber;
            OnBatonUpdated -= HandleBatonUpdate;
        }

        /// <summary>
        /// If the tablet is gone, we left the room or the application stopped, we must clear the screen and set no media being cast.
        /// </summary>
        static bool ShouldAbort()
        {
            // Because && binds tighter than ||, this aborts when the local player holds the baton
            // but Instance is gone, when not in a room, or when the application is not playing.
            // Any other case returns false with nothing touched.
            if (!(HasBaton && !Instance ||
                  !PhotonNetwork.InRoom ||
                  !Application.isPlaying)) return false;
            // The downloaded media is dropped first. The UI is reset only if a tablet instance
            // still exists, and then selection and cast are cleared on all clients.
            MediaTabletPlayer.ClearCache();

            if (Instance != null)
            {
                Instance.previewScreen.ClearMedia();
                // FileListTab again returns early unless this client owns the tablet and holds the
                // baton.
                Instance.FileListTab();
            }

            SelectedMediaLink = string.Empty;
            SelectedMediaType = MediaType.None;

            CastSetFalse(true);
            return true;
        }

        /// <summary>
        /// This takes in a list of files from the VXRAccount and populates the fileList ScrollView with a list of buttons.
        /// Those buttons' callbacks can then be assigned individually at creation. This function is also where we can put
        /// filtering logic to only allow certain file types to display in the fileList ScrollView.
        /// </summary>
        private async Task PopulateFileList()
        {
            // Without a login, only the no-results message is shown and existing listings are left
            // in place.
            if (!VXRAccount.Instance.IsLoggedIn)
            {
                noResultsMessage.SetActive(true);
                fileListingScrollView.SetActive(false);

                return;
            }

            noResultsMessage.SetActive(false);
            fileListingScrollView.SetActive(true);

            // Remove all existing buttons in the fileList ScrollView.

            foreach (Transform child in imageFileGrid.transform)
            {
                // Only active children are removed, and activeInHierarchy also needs every parent
                // active, so an inactive child such as a template stays across reloads. The same
                // rule applies to the four grids below.
                if (child.gameObject.activeInHierarchy)
                    Destroy(child.gameObject);
            }

            foreach (Transform child in videoFileGrid.transform)
            {
                if (child.gameObject.activeInHierarchy)
                    Destroy(child.gameObject);
            }

            foreach (Transform child in audioFileGrid.transform)
            {
                if (child.gameObject.activeInHierarchy)
                    Destroy(child.gameObject);
            }

            foreach (Transform child in pdfFileGrid.transform)
            {
                if (child.gameObject.activeInHierarchy)
                    Destroy(child.gameObject);
            }

            // The scroll view stays hidden while links are fetched. The results counter decides at
            // the end whether the list or the no-results message is shown.
            fileListingScrollView.SetActive(false);
            var results = 0;

            foreach (var file in VXRAccount.Instance.UserFiles)
            {
                // Each file's URL is awaited in turn, so listings appear in UserFiles order. A
                // file with no URL is skipped and not counted.
                var newLink = await file.GetURL();
                if (string.IsNullOrEmpty(newLink)) continue;

                // Filter media based on type.
                void Populate(MediaType mediaType, RectTransform fileParentGrid)
                {
                    // Populate is a local function that captures this iteration's file and
                    // newLink, so each button's click handler keeps its own link, name and type.
                    var fileListing = Instantiate(fileListingPrefab, fileParentGrid);
                    fileListing.SetActive(true);
                    var fileInGrid = fileListing.GetComponentInChildren<Button>();

                    var fileInGridText = fileInGrid.GetComponentInChildren<TextMeshProUGUI>();
                    fileInGridText.text = file.name;
                    results++;

                    fileInGrid.onClick.AddListener(async () =>
                    {
                        // Setting Loading makes Update show the spinner and disables the tab,
                        // reload and cast buttons until the download ends.
                        Loading = true;
                        PreviewTab();

                        // The old media is dropped before the new download so it cannot linger in
                        // the preview.
                        MediaTabletPlayer.ClearCache();
                        previewScreen.ClearMedia();
                        
                        var oldLink = SelectedMediaLink;
                        SelectedMediaLink = newLink;
                        SelectedMediaType = mediaType;
                        // For a different link, shouldProceed starts true: on failure the preview
                        // stays cleared and no cast is sent. Clicking the already selected link
                        // makes it false, so the branches below re-show it even if the download
                        // reports failure. They then set it true, so an active cast is resent.
                        var shouldProceed = oldLink != newLink;

                        switch (mediaType)
                        {
                            case MediaType.Image:
                            {
                                var result = await MediaTabletPlayer.DownloadImage();

                                if (result || !shouldProceed)
                                {
                                    // Checked after the await because the room may have been left,
                                    // or the tablet destroyed, while the download ran.
                                    if (ShouldAbort()) return;
                                    previewScreen.SetImage();
                                    previewScreen.ToggleAspectRatio(IsRatioLocked);
                                    shouldProceed = true;
                                }

                                // This second check also covers the path where the download failed
                                // and the preview was not set.
                                if (ShouldAbort()) return;
                                break;
                            }
                            case MediaType.Video:
                            {
                                var result = await MediaTabletPlayer.PrepareVideo();

                                if (result || !shouldProceed)
                                {
                                    if (ShouldAbort()) return;
                                    // A newly prepared video starts paused, and UpdateMediaTime
                                    // redraws the scrubber at once.
                                    IsPlayingMedia = false;
                                    UpdateMediaTime();
                                    shouldProceed = true;
                                    previewScreen.SetVideo();
                                }

                                if (ShouldAbort()) return;
                                break;
                            }
                            case MediaType.Pdf:
                            {
                                var result = await MediaTabletPlayer.DownloadPdf();

                                if (result || !shouldProceed)
                                {
                                    if (ShouldAbort()) return;
                                    previewScreen.SetPdf();
                                    UpdatePdfPageNumber();
                                    shouldProceed = true;
                                }

                                if (ShouldAbort()) return;
                                break;
                            }
                            case MediaType.Gif:
                            {
                                var result = await MediaTabletPlayer.DownloadGif();

                                if (result || !shouldProceed)
                                {
                                    if (ShouldAbort()) return;
                                    IsPlayingMedia = true; // GIFs always play.
                                    previewScreen.SetGif();
                                    previewScreen.ToggleAspectRatio(IsRatioLocked);
                                    shouldProceed = true;
                                }

                                if (ShouldAbort()) return;
                                break;
                            }
                            case MediaType.Audio:
                            case MediaType.AudioMPEG:
                            {
                                var result = await MediaTabletPlayer.DownloadAudio();

                                if (result || !shouldProceed)
                                {
                                    if (ShouldAbort()) return;
                                    // Audio also starts paused, matching the seek to 0 sent below.
                                    IsPlayingMedia = false;
                                    UpdateMediaTime();
                                    shouldProceed = true;
                                    previewScreen.SetAudio();
                                }

                                if (ShouldAbort()) return;
                                break;
                            }
                            default:
                            {
                                Debug.LogError($"Unsupported media type: {mediaType}");
                                break;
                            }
                        }

                        Loading = false;

                        // While casting, the new selection goes to everyone, including the sender.
                        // On the sender, DownloadAndCast finds the link already selected and skips
                        // the download.
                        if (IsCasting && shouldProceed)
                            TelegramSystem.Telegram.SendStaticTelegram("cast_media",
                                new RaiseEventOptions {Receivers = ReceiverGroup.All}, SelectedMediaLink,
                                (int) SelectedMediaType);

                        // Other clients are told to seek to 0 and stay paused, matching the local
                        // state set above.
                        if (mediaType == MediaType.Video || mediaType == MediaType.Audio || mediaType == MediaType.AudioMPEG)
                            TelegramSystem.Telegram.SendStaticTelegram("media_scrub_and_playback",
                                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, 0, false);

                        // Other clients are told the GIF plays, starting from frame 0.
                        if (mediaType == MediaType.Gif)
                            TelegramSystem.Telegram.SendStaticTelegram("toggle_gif_playback",
                                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, true, 0);

                        // Drops any updates held in MediaTabletPlayer.ReceivedUpdates now that
                        // this selection is in place.
                        MediaTabletPlayer.ReceivedUpdates = null;
                    });
                }

                // Routing uses substring matches. Any image type is listed, with image/gif
                // becoming Gif. PDFs are listed. Only Matroska, QuickTime and MP4 video are
                // listed. Any audio type containing "mpeg", such as audio/mpeg, becomes AudioMPEG.
                // Every other type is left out.
                if (file.mime_type.Contains("image"))
                {
                    Populate(file.mime_type.Contains("image/gif") ? MediaType.Gif : MediaType.Image, imageFileGrid);
                }
                else if (file.mime_type.Contains("application/pdf"))
                {
                    Populate(MediaType.Pdf, pdfFileGrid);
                }
                else if (file.mime_type.Contains("video/x-matroska") ||
                         file.mime_type.Contains("video/quicktime") ||
                         file.mime_type.Contains("video/mp4"))
                {
                    Populate(MediaType.Video, videoFileGrid);
                }
                else if (file.mime_type.Contains("audio"))
                {
                    Populate(file.mime_type.Contains("mpeg") ? MediaType.AudioMPEG : MediaType.Audio, audioFileGrid);
                }
            }
            // By the next frame the listings destroyed above are gone, since Destroy takes effect
            // at the end of the frame.
            await Awaitable.NextFrameAsync();

            noResultsMessage.SetActive(results == 0);
            fileListingScrollView.SetActive(results != 0);
        }

        /// <summary>
        /// Clears the list, then rebuilds it only on the master client inside a room. Every other
        /// client ends with an empty list.
        /// </summary>
        public void UpdatePlayerList()
        {
            // Remove all existing buttons in the playerList ScrollView.
            foreach (Transform child in playerListingContainer.transform)
            {
                if (child.gameObject.activeSelf)
                    Destroy(child.gameObject);
            }

            if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient) return;
            
            foreach (var player in PhotonNetwork.PlayerList)
            {
                var listingObject = Instantiate(playerListingPrefab, playerListingContainer);
                listingObject.SetActive(true);
                var listing = listingObject.GetComponentInChildren<Button>();
                var listingText = listing.GetComponentInChildren<TextMeshProUGUI>();
                listingText.text = player.NickName;
                if (player.Equals(PhotonNetwork.LocalPlayer)) listingText.text += " (You)";
                // The current holder's row is disabled so the baton cannot be given to them again.
                // With no holder, every row stays enabled.
                listing.interactable = !player.Equals(WhoHasBaton);
                // Each click handler captures its own player, because a foreach variable is fresh
                // on each iteration.
                listing.onClick.AddListener(() =>
                    {
                        PassBatonButton(player);
                    }
                );
            }
        }

        /// <summary>
        /// Each name must match the one used in SendStaticTelegram, and each Action's parameter
        /// types must match the order of the arguments sent. For example, late_join carries nine
        /// values in the order LateJoin sends them.
        /// </summary>
        public static void RegisterTelegrams()
        {
            if (_telegramsRegistered) return;

            TelegramSystem.Telegram.RegisterStatic("give_baton",
                new Action<int>(GiveBatonStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("relinquish_baton",
                new Action(RelinquishBatonStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("toggle_media_mute",
                new Action<bool>(ToggleMuteStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("media_scrub_and_playback",
                new Action<double, bool>(MediaScrubAndPlaybackStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("toggle_gif_playback",
                new Action<bool, int>(ToggleGifPlaybackStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("pdf_page_change",
                new Action<int>(PdfPageChangeStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("cast_media",
                new Action<string, int>(CastMediaStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("late_join",
                new Action<double, int, string, int, bool, bool, double, bool, int>(LateJoinStaticRPC));
            TelegramSystem.Telegram.RegisterStatic("clear_media",
                new Action<bool>(ClearMediaStaticRpc));
            TelegramSystem.Telegram.RegisterStatic("toggle_ratio",
                new Action<bool>(ToggleRatioStaticRPC));

            _telegramsRegistered = true;
        }

        /// <summary>
        /// Invalidating and re-registering telegrams is useful if multiple MediaTablets are placed in the same scene.
        /// </summary>
        public static void InvalidateAndRegisterTelegrams()
        {
            // Clearing the flag first forces every registration to run again.
            _telegramsRegistered = false;
            RegisterTelegrams();
        }

        /// <summary>
        /// Refreshes the baton list only when the master client has it open.
        /// </summary>
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);

            if (PhotonNetwork.IsMasterClient && playerListingContainer.gameObject.activeInHierarchy)
            {
                UpdatePlayerList();
            }
        }

        public static void LateJoin(int target)
        {
            // Sends the snapshot to one actor only. -1 stands for no baton holder, and the
            // interpolation clock time travels along so the receiver can place playback in time.
            var receiverGroup = new RaiseEventOptions {TargetActors = new[] {target}};

            TelegramSystem.Telegram.SendStaticTelegram("late_join", receiverGroup, PhotonInterpolationClock.Time,
                WhoHasBaton?.ActorNumber ?? -1,
                CastedMediaLink,
                (int) CastedMediaType,
                IsRatioLocked, IsMuted,
                MediaTabletPlayer.GetMediaTime, IsPlayingMedia,
                MediaTabletPlayer.CurrentPdfPage);
        }

        /// <summary>
        /// Only the master client reacts. It refreshes an open baton list and, if the leaver held
        /// the baton, takes it back itself.
        /// </summary>
        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            base.OnPlayerLeftRoom(otherPlayer);

            if (!PhotonNetwork.IsMasterClient) return;
            if (playerListingContainer.gameObject.activeInHierarchy)
            {
                UpdatePlayerList();
            }

            // By now the leaver is no longer in the room, so PassBatonButton skips
            // relinquish_baton and sends only give_baton.
            if (Equals(otherPlayer, WhoHasBaton))
                PassBatonButton(PhotonNetwork.MasterClient);
        }

        private static void GiveBatonStaticRPC(int actorId)
        {
            // Every client decides from the actor number whether it is now the holder.
            HasBaton = actorId == PhotonNetwork.LocalPlayer.ActorNumber;

            // Outside a room, CurrentRoom is null and the holder becomes null.
            WhoHasBaton = PhotonNetwork.CurrentRoom?.GetPlayer(actorId);
            OnBatonUpdated?.Invoke(actorId);
        }

        private static void RelinquishBatonStaticRPC()
        {
            // Returns the baton to the master client. PassBatonButton sends this to other clients
            // only, so the master itself never runs it from there.
            HasBaton = PhotonNetwork.IsMasterClient;
            WhoHasBaton = PhotonNetwork.MasterClient;

            OnBatonUpdated?.Invoke(PhotonNetwork.MasterClient.ActorNumber);
        }

        /// <summary>
        /// The cast is always cleared, the selection only when includeSelected is true.
        /// OnMediaCleared then lets listeners reset.
        /// </summary>
        private static void ClearMediaStaticRpc(bool includeSelected)
        {
            IsCasting = false;

            CastedMediaLink = string.Empty;
            CastedMediaType = MediaType.None;

            if (includeSelected)
            {
                SelectedMediaLink = string.Empty;
                SelectedMediaType = MediaType.None;
            }

            OnMediaCleared?.Invoke();
        }

        private static void ToggleRatioStaticRPC(bool isLocked)
        {
            IsRatioLocked = isLocked;

            OnDynamicRatioToggle?.Invoke(isLocked);
        }

        /// <summary>
        /// The page lives on MediaTabletPlayer. OnPdfPageChanged makes enabled tablets redraw their
        /// page label.
        /// </summary>
        private static void PdfPageChangeStaticRPC(int newPage)
        {
            MediaTabletPlayer.CurrentPdfPage = newPage;

            OnPdfPageChanged?.Invoke();
        }

        private static void ToggleGifPlaybackStaticRPC(bool shouldPlay, int frame)
        {
            // The frame is applied only when a GIF player exists. The play flag is set either way.
            if (MediaTabletPlayer.GifPlayer)
            {
                MediaTabletPlayer.GifPlayer.SetFrame(frame);
            }
            
            IsPlayingMedia = shouldPlay;
        }

        private static void ToggleMuteStaticRPC(bool shouldMute)
        {
            IsMuted = shouldMute;
        }

        /// <summary>
        /// The seek is applied before the flag, so the player resumes or pauses at the new time.
        /// </summary>
        private static void MediaScrubAndPlaybackStaticRPC(double time, bool isPlayingMedia)
        {
            MediaTabletPlayer.ScrubMediaTime(time);
            IsPlayingMedia = isPlayingMedia;
        }

        private static void CastMediaStaticRPC(string link, int type)
        {
            // DownloadAndCast is started without being awaited, so this handler returns while the
            // download runs.
            DownloadAndCast(link, (MediaType) type);
        }

        /// <summary>
        /// Applies a master's snapshot on a late joiner. It sets the holder name and flags, stores
        /// the time, play state and page in ReceivedUpdates, and then casts the link. HasBaton is
        /// not changed here.
        /// </summary>
        private static async void LateJoinStaticRPC(double photonTime, int batonHolder, string link, int type,
            bool ratioLock, bool mute, double time, bool isPlaying, int pdfPage)
        {
            if (batonHolder != -1)
            {
                WhoHasBaton = PhotonNetwork.CurrentRoom.GetPlayer(batonHolder);
                if (Instance)
                {
                    VXRLTranslationHandler.TranslateImmediate(Instance.castingText, "vxrltool_media_no_permission_dynamic", WhoHasBaton.NickName);
                }
            }
            IsRatioLocked = ratioLock;
            IsMuted = mute;
            IsPlayingMedia = isPlaying;

            // An existing buffer is reused, and only the four fields below are overwritten.
            if (MediaTabletPlayer.ReceivedUpdates == null)
                MediaTabletPlayer.ReceivedUpdates = new MediaTabletPlayer.ReceivedUpdatesWhileBusy();
            MediaTabletPlayer.ReceivedUpdates.LastPlayState = isPlaying;
            MediaTabletPlayer.ReceivedUpdates.LastScrubTime = time;
            MediaTabletPlayer.ReceivedUpdates.TimeOfPlay = photonTime;
            MediaTabletPlayer.ReceivedUpdates.LastPdfPage = pdfPage;

            await DownloadAndCast(link, (MediaType) type);
        }

        private static async Task DownloadAndCast(string link, MediaType type)
        {
            // An empty link means nothing was being cast, so a late joiner with no cast does
            // nothing further.
            if (string.IsNullOrEmpty(link)) return;

            // The download is skipped when the link is already cast or selected. For example, the
            // sender's own cast_media after previewing the file finds SelectedMediaLink equal to
            // the link and goes straight to the events.
            var shouldDownload = CastedMediaLink != link && SelectedMediaLink != link;

            SelectedMediaLink = link;
            SelectedMediaType = type;

            // Download individually if the previewed item is different.
            if (shouldDownload)
            {
                // Each download call reports success as a bool. None counts as a failure, and any
                // value outside the enum throws.
                var result = type switch
                {
                    MediaType.Image => await MediaTabletPlayer.DownloadImage(),
                    MediaType.Video => await MediaTabletPlayer.PrepareVideo(),
                    MediaType.Audio => await MediaTabletPlayer.DownloadAudio(),
                    MediaType.AudioMPEG => await MediaTabletPlayer.DownloadAudio(),
                    MediaType.Pdf => await MediaTabletPlayer.DownloadPdf(),
                    MediaType.Gif => await MediaTabletPlayer.DownloadGif(),
                    MediaType.None => false,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // We are not allowed to cast because of a download error.
                if (!result)
                {
                    // Clear the selection, but only if it's still for the same link and wasn't changed.
                    if (SelectedMediaLink == link)
                    {
                        SelectedMediaLink = string.Empty;
                        SelectedMediaType = MediaType.None;
                    }

                    // A failed download always clears the cast, even when the selection has since
                    // moved on.
                    CastedMediaLink = string.Empty;
                    CastedMediaType = MediaType.None;
                    return;
                }

                // Checked only after a real download, because that is where an await could outlive
                // the room or the tablet.
                if (ShouldAbort())
                    return;
            }

            switch (type)
            {
                case MediaType.Image:
                    OnImageCast?.Invoke();
                    break;
                case MediaType.Video:
                    OnVideoCast?.Invoke();
                    break;
                case MediaType.Audio:
                case MediaType.AudioMPEG:
                    OnAudioCast?.Invoke();
                    break;
                case MediaType.Pdf:
                    OnPdfCast?.Invoke();
                    break;
                case MediaType.Gif:
                    OnGifCast?.Invoke();
                    break;
                case MediaType.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // IsCasting and the cast link are set only after the cast event handlers have run, and
            // buffered late-join updates are dropped at that point.
            IsCasting = true;
            MediaTabletPlayer.ReceivedUpdates = null;

            CastedMediaLink = link;
            CastedMediaType = type;
        }

        public void FileListTab()
        {
            // Only the owner holding the baton may switch tabs. A list holding at most one child
            // in total triggers a reload, so the first visit fetches files automatically.
            if (!HasBaton || !photonView.IsMine) return;
            fileListTab.SetActive(true);
            previewTab.SetActive(false);
            var count = imageFileGrid.childCount + pdfFileGrid.childCount + videoFileGrid.childCount +
                        audioFileGrid.childCount;
            if (count <= 1) ReloadFilesButton();
        }

        public void PreviewTab()
        {
            // Unlike FileListTab, this only checks the baton, not ownership.
            if (!HasBaton) return;
            fileListTab.SetActive(false);
            previewTab.SetActive(true);
        }

        public void CastToggle()
        {
            if (!HasBaton) return;
            // Starting a cast needs a selection. Stopping keeps the selection, because
            // CastSetFalse is called with includeSelected false.
            if (!IsCasting)
            {
                if (SelectedMediaType != MediaType.None)
                    CastSetTrue();
            }
            else
            {
                CastSetFalse();
            }
        }

        /// <summary>
        /// The telegram goes to all, including the sender. IsCasting becomes true only when each
        /// client's own DownloadAndCast finishes.
        /// </summary>
        private static void CastSetTrue()
        {
            if (SelectedMediaType == MediaType.None) return;
            TelegramSystem.Telegram.SendStaticTelegram("cast_media",
                new RaiseEventOptions {Receivers = ReceiverGroup.All}, SelectedMediaLink, (int) SelectedMediaType);
        }

        /// <summary>
        /// Sent to every client, including this one, which clears the state through
        /// ClearMediaStaticRpc.
        /// </summary>
        private static void CastSetFalse(bool includeSelected = false)
        {
            TelegramSystem.Telegram.SendStaticTelegram("clear_media",
                new RaiseEventOptions {Receivers = ReceiverGroup.All}, includeSelected);
        }

        /// <summary>
        /// Master client only. A still-present holder is first told to relinquish, then everyone
        /// receives give_baton. Media and selection are then cleared everywhere, and the list is
        /// rebuilt. On other clients, relinquish sets the master as holder before give_baton names
        /// the new one.
        /// </summary>
        public void PassBatonButton(Player player)
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (player == null) return;

            if (WhoHasBaton != null && PhotonNetwork.CurrentRoom.GetPlayer(WhoHasBaton.ActorNumber) != null)
            {
                TelegramSystem.Telegram.SendStaticTelegram("relinquish_baton",
                    new RaiseEventOptions {Receivers = ReceiverGroup.Others});
            }

            // Set locally at once so the rebuilt list already disables the new holder's row.
            WhoHasBaton = player;
            TelegramSystem.Telegram.SendStaticTelegram("give_baton",
                new RaiseEventOptions {Receivers = ReceiverGroup.All}, player.ActorNumber);

            CastSetFalse(true);
            UpdatePlayerList();
        }

        public async void ReloadFilesButton()
        {
            // A second press during a reload is ignored.
            if (Reloading) return;

            Reloading = true;
            loadingIndicator.SetActive(true);

            // The finally block resets the flag and spinner even if fetching or listing throws.
            try
            {
                await VXRAccount.Instance.FetchFilesFromNexus();
                await PopulateFileList();
            }
            finally
            {
                Reloading = false;
                loadingIndicator.SetActive(false);
            }
        }

        public void TogglePlaybackButton()
        {
            if (!HasBaton) return;
            // A video that is not yet prepared cannot be toggled, and the flag is left unchanged.
            if (SelectedMediaType == MediaType.Video && !MediaTabletPlayer.IsVideoReady)
            {
                Debug.LogError("Video playback not ready");
                return;
            }

            // The flag flips locally first, and the new value is what gets sent.
            IsPlayingMedia = !IsPlayingMedia;
            
            switch (SelectedMediaType)
            {
                case MediaType.Audio:
                case MediaType.AudioMPEG:
                case MediaType.Video:
                    // Other clients get the current time together with the new state, so they
                    // resume or pause at the same point.
                    TelegramSystem.Telegram.SendStaticTelegram("media_scrub_and_playback",
                        new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                        MediaTabletPlayer.GetMediaTime, IsPlayingMedia);
                    break;
                case MediaType.Gif:
                    TelegramSystem.Telegram.SendStaticTelegram("toggle_gif_playback",
                        new RaiseEventOptions { Receivers = ReceiverGroup.Others }, IsPlayingMedia,
                        IsPlayingMedia
                            ? -1
                            : MediaTabletPlayer.GetMediaIndex); // -1 means we are _play_ing it, so don't overwrite frame
                    break;
            }
        }

        public void ToggleMuteButton()
        {
            if (!HasBaton) return;
            // Flips locally and sends the new value to the other clients.
            IsMuted = !IsMuted;
            TelegramSystem.Telegram.SendStaticTelegram("toggle_media_mute",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, IsMuted);
        }

        /// <summary>
        /// This fires EVERY frame that the Video Scrub Bar is being dragged with the mouse cursor.
        /// The new time is applied locally and sent to the other players as paused.
        /// </summary>
        public void OnTimeSliderChanged(float sliderValue)
        {
            // Only the baton holder may scrub. A time at or below 0 is ignored, for example
            // dragging to the start or scrubbing when the length is 0. The new time is sent as
            // paused.
            if (!HasBaton) return;
            var newTime = sliderValue * MediaTabletPlayer.GetMediaLength;
            if (newTime <= 0) return;
            SendNewVideoScrubTime(newTime);
        }

        /// <summary>
        /// Skips forward 5 seconds in the media.
        /// </summary>
        public void OnFastForward()
        {
            if (!HasBaton) return;
            // The seek is clamped to the media length. For example, at 118 s of 120 s, 123 s
            // becomes 120 s. The current play state is kept.
            var newTime = Math.Clamp(MediaTabletPlayer.GetMediaTime + 5, 0, MediaTabletPlayer.GetMediaLength);
            SendNewVideoScrubTime(newTime, IsPlayingMedia);
        }

        /// <summary>
        /// Skips backwards 5 seconds in the media.
        /// </summary>
        public void OnRewind()
        {
            if (!HasBaton) return;
            var newTime = Math.Clamp(MediaTabletPlayer.GetMediaTime - 5, 0, MediaTabletPlayer.GetMediaLength);
            SendNewVideoScrubTime(newTime, IsPlayingMedia);
        }

        /// <summary>
        /// Applies the seek and play state locally, redraws the scrubber, then sends both to the
        /// other clients. Video and audio both use it.
        /// </summary>
        private void SendNewVideoScrubTime(double scrubTime, bool isPlayingMedia = false)
        {
            IsPlayingMedia = isPlayingMedia;

            MediaTabletPlayer.ScrubMediaTime(scrubTime);
            UpdateMediaTime();

            TelegramSystem.Telegram.SendStaticTelegram("media_scrub_and_playback",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, scrubTime, IsPlayingMedia);
        }

        /// <summary>
        /// Steps back a page in the currently cued PDF.
        /// </summary>
        public void PreviousPdfPage()
        {
            if (!HasBaton) return;
            // Page 0 is the lower bound.
            if (MediaTabletPlayer.CurrentPdfPage <= 0) return;
            MediaTabletPlayer.CurrentPdfPage--;
            previewScreen.ChangePdfPage();
            TelegramSystem.Telegram.SendStaticTelegram("pdf_page_change",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, MediaTabletPlayer.CurrentPdfPage);
        }

        /// <summary>
        /// Steps forward a page in the currently cued PDF.
        /// </summary>
        public void NextPdfPage()
        {
            if (!HasBaton) return;
            // Pages are zero-based, so for a 10-page PDF the last index is 9 and Next stops there.
            if (MediaTabletPlayer.CurrentPdfPage >= MediaTabletPlayer.PdfDocument.GetPageCount() - 1) return;
            MediaTabletPlayer.CurrentPdfPage++;
            previewScreen.ChangePdfPage();
            TelegramSystem.Telegram.SendStaticTelegram("pdf_page_change",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, MediaTabletPlayer.CurrentPdfPage);
        }

        /// <summary>
        /// Skips to the first page in the currently cued PDF.
        /// </summary>
        public void FirstPdfPage()
        {
            if (!HasBaton) return;
            // Each page change updates the local preview first and then sends the new index to the
            // other clients.
            MediaTabletPlayer.CurrentPdfPage = 0;
            previewScreen.ChangePdfPage();
            TelegramSystem.Telegram.SendStaticTelegram("pdf_page_change",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, MediaTabletPlayer.CurrentPdfPage);
        }

        /// <summary>
        /// Skips to the last page in the currently cued PDF.
        /// </summary>
        public void LastPdfPage()
        {
            if (!HasBaton) return;
            // Jumps to the last zero-based index, for example 11 for a 12-page document.
            MediaTabletPlayer.CurrentPdfPage = MediaTabletPlayer.PdfDocument.GetPageCount() - 1;
            previewScreen.ChangePdfPage();
            TelegramSystem.Telegram.SendStaticTelegram("pdf_page_change",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, MediaTabletPlayer.CurrentPdfPage);
        }

        /// <summary>
        /// Shows the page one-based, for example index 0 of 12 becomes "1/12". With no document or
        /// no pages the label is blank.
        /// </summary>
        private void UpdatePdfPageNumber()
        {
            var document = MediaTabletPlayer.PdfDocument;
            var pageCount = document?.GetPageCount() ?? 0;
            if (document == null || pageCount == 0)
            {
                pdfPageNumberText.text = string.Empty;
                return;
            }

            pdfPageNumberText.text = $"{MediaTabletPlayer.CurrentPdfPage + 1}/{pageCount}";
        }

        /// <summary>
        /// Runs on every enabled tablet when the baton changes. It names the new holder, drops
        /// local media and both selection and cast, and sends clear_media to all clients.
        /// </summary>
        private void HandleBatonUpdate(int actorId)
        {
            WhoHasBaton = PhotonNetwork.CurrentRoom.GetPlayer(actorId);
            VXRLTranslationHandler.TranslateImmediate(castingText, "vxrltool_media_no_permission_dynamic", WhoHasBaton.NickName);

            previewScreen.ClearMedia();

            MediaTabletPlayer.ClearCache();

            SelectedMediaLink = string.Empty;
            SelectedMediaType = MediaType.None;

            CastedMediaLink = string.Empty;
            CastedMediaType = MediaType.None;

            CastSetFalse(true);

            if (HasBaton) FileListTab(); // Make us update the list when we obtain the baton
        }

        /// <summary>
        /// Only the baton holder may toggle. It applies the new lock to this preview and sends it
        /// to the other clients, whose handler sets the flag and raises OnDynamicRatioToggle.
        /// </summary>
        public void ToggleImageRatioButton()
        {
            if (!HasBaton) return;
            var locked = !IsRatioLocked;
            IsRatioLocked = locked;
            previewScreen.ToggleAspectRatio(locked);
            TelegramSystem.Telegram.SendStaticTelegram("toggle_ratio",
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, locked);
        }
    }
}
