/*
 * Controls an AudioSource from play, pause and skip buttons and shows playback progress on a
 * slider. Enabling the object starts playback with the pause button showing, and disabling it
 * rewinds and stops, so each enable starts from the beginning. Play and Pause swap which of the
 * two buttons is visible, and Update polls the source each frame to move the slider and to show
 * the play button again once playback has stopped.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioNodeUIController : MonoBehaviour
{
    [Header("UI References")]
    public Button playButton;
    public Button pauseButton;
    public Button skipFwdButton;
    public Button skipBackButton;
    public Slider slider;
    public AudioSource audioSource;

    [Header("Settings")]
    [Range(1,30)] public float skipAmount = 5f;

    void Start()
    {
        playButton.onClick.AddListener(Play);
        pauseButton.onClick.AddListener(Pause);
        skipFwdButton.onClick.AddListener(skipForward);
        skipBackButton.onClick.AddListener(skipBackward);
    }

    void OnEnable()
    {
        playButton.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);
        audioSource.Play();  
    }

    private void OnDisable()
    {
        audioSource.time = 0;
        audioSource.Stop();
    }

    void Play()
    {
        audioSource.Play();
        playButton.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);
    }

    void Pause()
    {
        audioSource.Pause();
        playButton.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);
    }

    void skipForward()
    {
        // Skips only if the new time stays inside the clip: with a 60 s clip at 57 s and
        // skipAmount 5, 62 is not below 60, so the time stays unchanged.
        if (audioSource.time + skipAmount < audioSource.clip.length)
        {
            audioSource.time += skipAmount;
        }
    }

    void skipBackward()
    {
        // Near the start this clamps to 0 rather than going negative: at 3 s with a 5 s skip, 3 -
        // 5 is not above 0, so time becomes 0.
        if (audioSource.time - skipAmount > 0)
        {
            audioSource.time -= skipAmount;
        }
        else
        {
            audioSource.time = 0;
        }
    }

    void Update()
    {
        if (audioSource.clip != null)
        {
            float normalizedTime = audioSource.time / audioSource.clip.length;

            // At time 0 nothing below runs, so the slider keeps the last value it was given.
            if (normalizedTime > 0)
            {
                slider.value = normalizedTime;
                // A stop within the last 5% counts as finished. For a 60 s clip, stopping at 57 s
                // or later rewinds to 0. An earlier stop, such as from Pause, only swaps the
                // buttons and keeps the position.
                if (normalizedTime >= 0.95 && !audioSource.isPlaying)
                {
                    audioSource.Stop();
                    audioSource.time = 0;

                    pauseButton.gameObject.SetActive(false);
                    playButton.gameObject.SetActive(true);
                    return;
                }
                else if (!audioSource.isPlaying)
                {
                    pauseButton.gameObject.SetActive(false);
                    playButton.gameObject.SetActive(true);
                }
            }
        }
    }
}
