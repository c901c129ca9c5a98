/*
 * Shows an image element whose imageId is a download URL. The file is fetched through
 * ScratchpadImageCache only when the owner id parsed from the URL matches the bubble's original
 * creator or the "NexusID" property of a player in the room; otherwise a status label says why.
 * Refresh applies rect, tint and flip, and on a URL change resets the state and tries to start.
 * OnPeerReady and the player-entered callback retry later, once a peer exists or the owner joins.
 * After a load during local authoring, an element still at the 320x320 spawn size is resized to
 * the sprite's aspect.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad {
    public class ScratchpadImageElement : ScratchpadElementView {
        [SerializeField] private Image background;
        [SerializeField] private TextMeshProUGUI label;
        private string _boundUrl = string.Empty;
        private string _userFilePlayerId = string.Empty;
        /// <summary>
        /// True whenever a non-empty URL is bound. It stays true after a refused attempt, so later
        /// peer or player events can retry.
        /// </summary>
        private bool _receivedUrl;
        /// <summary>
        /// Set once a download or cache hit has begun for the bound URL, so it never starts twice.
        /// </summary>
        private bool _startedDownload;
        private bool _subscribedToPlayerEnter;
        /// <summary>
        /// Ensures the size is fitted at most once per bound URL; ResetDownload clears it.
        /// </summary>
        private bool _appliedFittedSize;
        private Sprite _loadedSprite;
        private VXRLTranslation downloading;
        private VXRLTranslation couldNotDownload;
        private VXRLTranslation belongsToSomeoneElse;

        public Sprite LoadedSprite { get { return _loadedSprite; } }

        /// <summary>
        /// The status translations are built once and reused by SetStatus.
        /// </summary>
        private void Awake() {
            downloading = new VXRLTranslation("common_downloading").WithSuffix("...");
            couldNotDownload = new VXRLTranslation("vxrl_download_lobby_reason_download_failed");
            belongsToSomeoneElse = new VXRLTranslation("spawnables_userfile_not_mine").WithParameters(new VXRLTranslation("common_image").WithLowercase());
        }

        public override void Refresh() {
            ScratchpadElementData data = Data;
            if (data == null) return;
            ApplyRect(data);
            ApplyTint(data);
            ApplyFlip(data);
            string url = data.imageId ?? string.Empty;
            // Refreshes caused by moves or restyling keep the same URL and return here, so the
            // download state and the loaded sprite survive them.
            if (url == _boundUrl && _receivedUrl) return;
            ResetDownload(url);
            EnsureSubscribed();
            TryStartDownload(GetRoomPlayers());
        }

        public void OnPeerReady() {
            EnsureSubscribed();
            // Only a URL that is bound but not yet started is retried, now that a peer may exist.
            if (_receivedUrl && !_startedDownload) TryStartDownload(GetRoomPlayers());
        }

        private void ApplyTint(ScratchpadElementData data) {
            if (background == null) return;
            // Without data the tint falls back to white, which shows the sprite's own colors.
            background.color = data != null ? data.color : Color.white;
        }

        private void ApplyFlip(ScratchpadElementData data) {
            // The flip goes on the background and label rather than the element's rect, so the
            // rect keeps its unflipped layout.
            Vector3 scale = new Vector3(data != null && data.flipHorizontal ? -1f : 1f,
                data != null && data.flipVertical ? -1f : 1f, 1f);
            if (background != null) background.rectTransform.localScale = scale;
            if (label != null) label.rectTransform.localScale = scale;
        }

        private void ResetDownload(string url) {
            _boundUrl = url ?? string.Empty;
            // An empty URL clears the status and stops here, so no owner id is parsed.
            _receivedUrl = !string.IsNullOrEmpty(_boundUrl);
            _startedDownload = false;
            _appliedFittedSize = false;
            _userFilePlayerId = string.Empty;
            ReleaseLoadedSprite();
            if (!_receivedUrl) { SetStatus(null); return; }
            // The capture is the second path segment after user-files. For example,
            // ".../usercontent/user-files/x/p42/pic.png" gives "p42". A URL that doesn't match
            // leaves the id empty, and TryStartDownload then shows the download-failed status.
            Match match = Regex.Match(_boundUrl, @"usercontent/user-files/[^/]+/([^/]+)");
            _userFilePlayerId = match.Success ? match.Groups[1].Value : string.Empty;
        }

        private void TryStartDownload(params Photon.Realtime.Player[] playersToCheck) {
            if (!_receivedUrl) return;
            if (_startedDownload) return;
            if (string.IsNullOrEmpty(_userFilePlayerId)) { SetStatus(couldNotDownload); return; }
            CreatorSpace.SelectionBubble.IPeerSeparateLayout peer = Sheet?.Gateway?.Peer;
            // With no peer yet, the method returns without setting a status. EnsureSubscribed and
            // OnPeerReady bring it back here later.
            if (peer == null) return;
            // The bubble's original creator counts as an owner even if they are not in the room.
            bool isMine = peer.GetBubble().OriginalCreator.Item2.Equals(_userFilePlayerId);
            if (playersToCheck != null) {
                foreach (Photon.Realtime.Player player in playersToCheck) {
                    // Scanning stops at the first match; players without a "NexusID" property are
                    // skipped.
                    if (isMine) break;
                    if (player != null &&
                        player.CustomProperties.TryGetValue("NexusID", out object id))
                        isMine = id.Equals(_userFilePlayerId);
                }
            }
            if (isMine) {
                // The flag is set before the cache check, so a re-entrant call during the await
                // cannot start a second download.
                _startedDownload = true;
                if (ScratchpadImageCache.TryGet(_boundUrl, out Sprite cached)) { ApplyLoaded(cached); return; }
                SetStatus(downloading);
                // The task is discarded on purpose; StartDownload handles its own result.
                _ = StartDownload();
            }
            else SetStatus(belongsToSomeoneElse);
        }

        private async Task StartDownload() {
            string url = _boundUrl;
            Sprite sprite = await ScratchpadImageCache.Load(url);
            // After the await, the component may have been destroyed (Unity's == null), or the URL
            // may have changed. Either way the result is dropped so it cannot overwrite newer
            // state.
            if (this == null || _boundUrl != url) return;
            if (!sprite) { SetStatus(couldNotDownload); return; }
            ApplyLoaded(sprite);
        }

        private void ApplyLoaded(Sprite sprite) {
            // Releasing only clears the reference; the sprite itself stays owned by
            // ScratchpadImageCache.
            ReleaseLoadedSprite();
            _loadedSprite = sprite;
            if (background) {
                background.sprite = sprite;
                background.enabled = true;
                // The tint is reapplied because the image has just been enabled with a new sprite.
                ApplyTint(Data);
            }
            SetStatus(null);
            MaybeFitSize(sprite);
        }

        private void MaybeFitSize(Sprite sprite) {
            // Only the local author resizes, so peers don't all write a size for the same element.
            if (Sheet == null || !Sheet.LocalAuthoring || _appliedFittedSize) return;
            ScratchpadElementData data = Data;
            // A size the user has already changed away from 320x320 is left alone.
            if (data == null || !IsSpawnSquare(data.size)) return;
            Rect bounds = sprite.rect;
            // For example, an 800x400 sprite gives 320x160 and a 400x800 sprite gives 160x320.
            Sheet.SetImageSize(ElementId, FittedSize(bounds.width, bounds.height));
            _appliedFittedSize = true;
        }

        private static bool IsSpawnSquare(Vector2 size) {
            return Mathf.Abs(size.x - 320f) < 0.5f && Mathf.Abs(size.y - 320f) < 0.5f;
        }

        private static Vector2 FittedSize(float width, float height) {
            const float longSide = 320f;
            // Zero or negative dimensions fall back to the square spawn size.
            if (width <= 0f || height <= 0f) return new Vector2(longSide, longSide);
            if (width >= height) return new Vector2(longSide, longSide * (height / width));
            return new Vector2(longSide * (width / height), longSide);
        }

        private void EnsureSubscribed() {
            if (_subscribedToPlayerEnter) return;
            CreatorSpace.SelectionBubble.IPeerSeparateLayout peer = Sheet?.Gateway?.Peer;
            if (peer == null) return;
            // Subscribing once lets the element start its download when the owning player joins
            // later.
            peer.AddPlayerEnteredRoomListener(OnPlayerEnteredRoom);
            _subscribedToPlayerEnter = true;
        }

        private void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer) {
            // Only the newcomer is checked; the players already in the room were checked earlier.
            if (_receivedUrl && !_startedDownload) TryStartDownload(newPlayer);
        }

        private Photon.Realtime.Player[] GetRoomPlayers() {
            CreatorSpace.SelectionBubble.IPeerSeparateLayout peer = Sheet?.Gateway?.Peer;
            // With no peer, an empty array is returned, so the loop in TryStartDownload only
            // checks the original creator.
            return peer == null ? Array.Empty<Photon.Realtime.Player>() : peer.GetPlayersInRoom();
        }

        private void SetStatus(VXRLTranslation translation) {
            if (label == null) return;
            // A null translation hides the label entirely instead of showing empty text.
            if (translation == null) { label.gameObject.SetActive(false); return; }
            label.gameObject.SetActive(true);
            VXRLTranslationHandler.TranslateImmediate(label, translation);
        }

        private void ReleaseLoadedSprite() {
            // The background is cleared only if it still shows this sprite, so an image assigned
            // elsewhere is not cleared.
            if (background && background.sprite == _loadedSprite) background.sprite = null;
            _loadedSprite = null;
        }

        private void OnDestroy() {
            if (_subscribedToPlayerEnter) {
                _subscribedToPlayerEnter = false;
                CreatorSpace.SelectionBubble.IPeerSeparateLayout peer = Sheet?.Gateway?.Peer;
                if (peer != null) {
                    // An InvalidOperationException from removing the listener during teardown is
                    // ignored, so OnDestroy still releases the sprite.
                    try { peer.RemovePlayerEnteredRoomListener(OnPlayerEnteredRoom); }
                    catch (InvalidOperationException) { }
                }
            }
            ReleaseLoadedSprite();
        }
    }
}
