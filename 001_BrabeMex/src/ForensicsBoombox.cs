/*
 * Cycles through a list of songs on one AudioSource with next, previous, mute and a grabbable
 * volume dial, keeping the title and volume texts in step through the translation handler. Dial
 * grab and release are passed on to UnityEvents assigned in the inspector.
 */
using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class ForensicsBoombox : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private BoomboxSong[] songs;
    private int songIndex = 0;

    [SerializeField] private NewGrabbableDial volumeDial;
    [SerializeField] private TextMeshProUGUI volumeText;
    [SerializeField] private TextMeshProUGUI songTitleText;
    [SerializeField] private Grabbable dialGrabbable;
    [SerializeField] private UnityEvent onDialBeforeGrabEvent;
    [SerializeField] private UnityEvent onDialReleaseEvent;

    private bool muted = false;

    /// <summary>
    /// Starts on songs[0], which matches the initial songIndex of 0, so the array needs at least
    /// one entry.
    /// </summary>
    void Start()
    {
        ShowVolume();
        ShowSongTitle();
        audioSource.clip = songs[0].song;
        audioSource.Play();

        dialGrabbable.OnBeforeGrabEvent += OnBeforeGrabDial;
        dialGrabbable.OnReleaseEvent += OnReleaseDial;
    }

    private void OnBeforeGrabDial(Hand hand, Grabbable grabbable) {
        onDialBeforeGrabEvent.Invoke();
    }

    private void OnReleaseDial(Hand hand, Grabbable grabbable) {
        onDialReleaseEvent.Invoke();
    }

    public void PlayNextSong() {
        songIndex++;

        // The index wraps both ways: with three songs, next from 2 goes to 0 and previous from 0
        // goes to 2.
        if (songIndex > songs.Length - 1) {
            songIndex = 0;
        }

        ShowSongTitle();
        audioSource.Stop();
        audioSource.clip = songs[songIndex].song;
        audioSource.Play();
    }

    public void PlayPreviousSong() {
        songIndex--;

        if (songIndex < 0) {
            songIndex = songs.Length - 1;
        }

        ShowSongTitle();
        audioSource.Stop();
        audioSource.clip = songs[songIndex].song;
        audioSource.Play();
    }

    public void ToggleMute() {
        muted = !muted;
        // Muting leaves the volume and song untouched; both texts are refreshed because each shows
        // a muted message instead.
        audioSource.mute = muted;

        ShowSongTitle();
        ShowVolume();
    }

    public void ChangeVolume() {
        // The dial value is divided by 7; for example 3.5 gives a volume of 0.5, which is shown
        // back as 3. A result of 0 or less, or over 100, is ignored and the previous volume stays.
        float targetValuePercentage = volumeDial.GetCurrentValue() / 7;

        if (targetValuePercentage > 0 && targetValuePercentage <= 100) {
            audioSource.volume = targetValuePercentage;
            ShowVolume();
        }
    }

    private void ShowSongTitle() {
        if (muted) {
            VXRLTranslationHandler.Translate(songTitleText, "forensics_boombox_muted");
        }
        else {
            VXRLTranslationHandler.Translate(songTitleText, VXRLTranslation.AsPlainText(songs[songIndex].songName));
        }
    }

    private void ShowVolume() {
        if (muted) {
            VXRLTranslationHandler.Translate(volumeText, "forensics_boombox_volume_muted");
        }
        else {
            // Shows volume times 7, reversing the 1/7 dial scaling into the dial's units.
            VXRLTranslationHandler.Translate(volumeText, "forensics_boombox_volume", ((int)(audioSource.volume * 7)).ToString());
        }
    }
}
