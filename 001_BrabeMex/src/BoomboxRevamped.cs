/*
 * Drives a music player UI in which an AudioSource steps through the songs array by a wrapping
 * songIndex, while buttons, a toggle and a slider mute, loop, shuffle and set the volume. The
 * muted flag is the state every method checks: track changes always load the new clip but play it
 * only when unmuted, and muting pauses the source and the sound particles together. Start must run
 * first, since it loads song 0 and wires every UI listener.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BrabeMex.Misc;

public class BoomboxRevamped : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private BoomboxSong[] songs;

    /// <summary>
    /// Position of the current track in songs; the wrap checks keep it in 0..Length-1, and a
    /// shuffle leaves it unchanged.
    /// </summary>
    private int songIndex;

    [SerializeField]
    private TextMeshProUGUI volumeText;

    [SerializeField]
    private TextMeshProUGUI songTitleText;

    [SerializeField]
    private Toggle loopToggle;

    [SerializeField]
    private Button shuffleButton;

    [SerializeField]
    private Button volumeUIButton;

    [SerializeField]
    private Image volumeIcon;

    [SerializeField]
    private Sprite volumeOnSprite;

    [SerializeField]
    private Sprite volumeOffSprite;

    [SerializeField]
    private ParticleSystem[] soundParticles;

    private bool muted;

    [SerializeField]
    private bool playOnStart;

    [SerializeField]
    private Slider volumeSlider;

    private bool loopEnabled;

    // Start is called before the first frame update
    void Start()
    {
        // Requires at least one song; an empty array throws here before any listener is wired.
        songTitleText.text = songs[0].songName;
        audioSource.clip = songs[0].song;

        // Set up slider
        volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);
        audioSource.volume = volumeSlider.value;
        // The percentage is truncated to an integer, so a slider value of 0.456 reads 45.
        volumeText.text = ((int)(audioSource.volume * 100f)).ToString();

        if (playOnStart)
        {
            SetAudioPlaying(true);
        }
        else
        {
            // muted starts false, so this toggle lands on muted and pauses the source, giving a
            // silent start with the Muted labels.
            ToggleMute();
        }

        loopToggle.onValueChanged.AddListener(delegate { ToggleLoop(loopToggle); });
        shuffleButton.onClick.AddListener(ShuffleSongList);
        volumeUIButton.onClick.AddListener(ToggleMute);
    }

    public void PlayNextSong()
    {
        songIndex++;

        // Wraps forward: with three songs, index 2 becomes 3 and is reset to 0.
        if (songIndex > songs.Length - 1)
        {
            songIndex = 0;
        }

        songTitleText.text = songs[songIndex].songName;
        // The clip is swapped even while muted, so a later unmute plays the newly chosen song.
        audioSource.Stop();
        audioSource.clip = songs[songIndex].song;

        if (!muted)
        {
            audioSource.Play();
        }
    }

    public void PlayPreviousSong()
    {
        songIndex--;

        if (songIndex < 0)
        {
            songIndex = songs.Length - 1;
        }

        songTitleText.text = songs[songIndex].songName;
        audioSource.Stop();
        audioSource.clip = songs[songIndex].song;

        if (!muted)
        {
            audioSource.Play();
        }
    }

    public void ToggleMute()
    {
        muted = !muted;
        audioSource.mute = muted;

        if (muted)
        {
            songTitleText.text = "Muted";
            volumeText.text = "Muted";
            volumeIcon.sprite = volumeOffSprite;
            SetAudioPlaying(false);
        }
        else
        {
            songTitleText.text = songs[songIndex].songName;
            volumeText.text = string.Format("{0}", (int)(audioSource.volume * 100f));
            volumeIcon.sprite = volumeOnSprite;
            SetAudioPlaying(true);
        }
    }

    // Method to mute the radio, used by other managers who need access
    public void ForceMute()
    {
        // Unlike ToggleMute this always ends muted, so calling it twice leaves the player silent
        // rather than flipping back.
        muted = true;
        audioSource.mute = true;
        songTitleText.text = "Muted";
        volumeText.text = "Muted";
        volumeIcon.sprite = volumeOffSprite;
        SetAudioPlaying(false);
    }

    public void ToggleLoop(Toggle incomingToggle)
    {
        // Loop is copied from the toggle's state rather than flipped, so it stays in step with the
        // UI.
        loopEnabled = incomingToggle.isOn;
        audioSource.loop = loopEnabled;
    }

    private void ShuffleSongList()
    {
        if (songs == null || songs.Length <= 1)
        {
            return;
        }

        // Store current audio clip so a different song follows the shuffle
        AudioClip currentClip = audioSource.clip;

        // Fisher-Yates shuffle algorithm
        for (int i = songs.Length - 1; i > 0; i--)
        {
            // The integer Random.Range excludes its upper bound, so i + 1 lets position i keep its
            // own song.
            int randomIndex = UnityEngine.Random.Range(0, i + 1);

            // Swap songs
            BoomboxSong temp = songs[i];
            songs[i] = songs[randomIndex];
            songs[randomIndex] = temp;

        }

        // If the current song is still at songIndex, swap a different song into that position
        if (songs[songIndex].song == currentClip)
        {
            // Takes the first other slot that holds a different clip; if every entry shares the
            // current clip, no swap happens and the same song plays again.
            for (int j = 0; j < songs.Length; j++)
            {
                if (j != songIndex && songs[j].song != currentClip)
                {
                    BoomboxSong temp = songs[songIndex];
                    songs[songIndex] = songs[j];
                    songs[j] = temp;
                    break;
                }
            }
        }

        // Update the UI and playback
        songTitleText.text = songs[songIndex].songName;
        audioSource.Stop();
        audioSource.clip = songs[songIndex].song;

        if (!muted)
        {
            audioSource.Play();
        }
    }

    private void OnVolumeSliderChanged(float value)
    {
        // Volume follows the slider even while muted; the label keeps reading Muted until
        // ToggleMute restores the number.
        audioSource.volume = value;
        if (muted)
            return;
        volumeText.text = string.Format("{0}", (int)(audioSource.volume * 100f));
    }

    private void SetAudioPlaying(bool on)
    {
        // Audio and sound particles are switched together here, while next, previous and shuffle
        // leave the particles as they are.
        if (on)
        {
            audioSource.Play();
            ActivateSoundParticles(true);
        }
        else
        {
            audioSource.Pause();
            ActivateSoundParticles(false);
        }
    }

    private void ActivateSoundParticles(bool on)
    {
        foreach (ParticleSystem particles in soundParticles)
        {
            if (on)
            {
                particles.Play();
            }
            else
            {
                particles.Stop();
            }
        }
    }
}
