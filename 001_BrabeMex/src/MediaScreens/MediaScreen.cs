using UnityEngine;
using UnityEngine.UI;

namespace MediaScreens
{
    /// <summary>
    /// A screen that shows what the media tablet casts: the texture of the cast video, image, PDF
    /// page or GIF, or the audio visualizer for audio. With the aspect ratio locked, the picture
    /// keeps the media's ratio.
    /// </summary>
    public class MediaScreen : MonoBehaviour
    {
        [SerializeField] private RawImage display;
        [SerializeField] private GameObject audioDisplay;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        [SerializeField] private float pdfQuality = 1f;

        // A screen in the room follows what the tablet casts; the tablet's own preview shows its selection instead.
        private void OnEnable()
        {
            if (GetComponentInParent<MediaTablet>(true)) return;
            MediaTablet.OnImageCast += SetImage;
            MediaTablet.OnVideoCast += SetVideo;
            MediaTablet.OnAudioCast += SetAudio;
            MediaTablet.OnPdfCast += SetPdf;
            MediaTablet.OnGifCast += SetGif;
            MediaTablet.OnMediaCleared += ClearMedia;
            MediaTablet.OnPdfPageChanged += ChangePdfPage;
            MediaTablet.OnDynamicRatioToggle += ToggleAspectRatio;
        }

        private void OnDisable()
        {
            MediaTablet.OnImageCast -= SetImage;
            MediaTablet.OnVideoCast -= SetVideo;
            MediaTablet.OnAudioCast -= SetAudio;
            MediaTablet.OnPdfCast -= SetPdf;
            MediaTablet.OnGifCast -= SetGif;
            MediaTablet.OnMediaCleared -= ClearMedia;
            MediaTablet.OnPdfPageChanged -= ChangePdfPage;
            MediaTablet.OnDynamicRatioToggle -= ToggleAspectRatio;
        }

        public void SetVideo() => Show(MediaTabletPlayer.VideoPlayer ? MediaTabletPlayer.VideoPlayer.targetTexture : null);

        public void SetImage() => Show(MediaTabletPlayer.ImageCache);

        /// <summary>
        /// Renders the current page (at pdfQuality times its size) unless the player has it
        /// cached, and shows it.
        /// </summary>
        public void SetPdf()
        {
            MediaTabletPlayer.UpdatePdf(pdfQuality);
            Show(MediaTabletPlayer.GetPdfTexture());
        }

        public void SetGif() => Show(MediaTabletPlayer.GifPlayer ? MediaTabletPlayer.GifPlayer.targetTexture : null);

        public void SetAudio()
        {
            Show(null);
            if (audioDisplay) audioDisplay.SetActive(true);
        }

        public void ClearMedia() => Show(null);

        /// <summary>
        /// Shows the PDF page the player turned to.
        /// </summary>
        public void ChangePdfPage() => SetPdf();

        /// <summary>
        /// Locked, the picture takes the cast media's ratio; unlocked, it fills the screen.
        /// </summary>
        public void ToggleAspectRatio(bool locked)
        {
            if (!aspectRatioFitter) return;
            aspectRatioFitter.enabled = locked;
            aspectRatioFitter.aspectRatio = MediaTabletPlayer.Ratio;
        }

        private void Show(Texture texture)
        {
            if (audioDisplay) audioDisplay.SetActive(false);
            if (!display) return;
            display.texture = texture;
            display.enabled = texture;
            if (aspectRatioFitter) aspectRatioFitter.aspectRatio = MediaTabletPlayer.Ratio;
        }
    }
}
