/*
 * Controls a music player from UI actions. Next and previous step through the song list with
 * wraparound and restart playback. The remaining methods toggle mute and looping, apply a dial's
 * value as the volume, and show or hide the loop button.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoomboxManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] songs;
    private int songIndex;


    [SerializeField] private RoboticsDial volumeDial;

    [SerializeField] private Text repeatButtonText;
    [SerializeField] private GameObject repeatSongButton;

    private bool repeatSong;

    private bool advancedOptionsOpen;

    bool muted;
    public void PlayNextSong()
    {
        // Wraps past the end: with three songs, index 2 becomes 3, which exceeds 2, so playback
        // returns to song 0.
        songIndex++;
        if (songIndex > songs.Length - 1)
        {
            songIndex = 0;
        }
        Debug.LogError(songIndex);
        audioSource.Stop();
        // Playing through the source's clip lets audioSource.loop apply.
        audioSource.clip = songs[songIndex];
        audioSource.Play();
    }
    public void PlayPreviousSong()
    {
        // Wraps past the start: from index 0 it goes to -1 and then to the last song.
        songIndex--;
        if (songIndex < 0)
        {
            songIndex = songs.Length - 1;
        }
        Debug.LogError(songIndex);
        audioSource.Stop();
        audioSource.clip = songs[songIndex];
        audioSource.Play();
    }

    public void ToggleMute()
    {
        muted = !muted;
        audioSource.mute = muted;
    }

    public void ChangeVolume()
    {
        // The dial's value is passed through unchanged, and AudioSource.volume works on a 0 to 1
        // range.
        float volume = volumeDial.GetCurrentValue();
        audioSource.volume = volume;
    }

    public void ToggleRepeat()
    {
        repeatSong = !repeatSong;

        if(repeatSong)
        {
           audioSource.loop = true;
           repeatButtonText.text = "Loop Song: Enabled";
        }
        else
        {
            audioSource.loop = false;
            repeatButtonText.text = "Loop Song: Disabled"; 
        }
           
    }

    public void ToggleAdvancedOptions()
    {
        Debug.LogError("SADASDA");
        advancedOptionsOpen = !advancedOptionsOpen;
        // Showing or hiding the loop button toggles its collider, its image and its first two
        // children together.
        repeatSongButton.GetComponent<BoxCollider>().enabled = advancedOptionsOpen;
        repeatSongButton.GetComponent<Image>().enabled = advancedOptionsOpen;
        repeatSongButton.transform.GetChild(0).gameObject.SetActive(advancedOptionsOpen);
        repeatSongButton.transform.GetChild(1).gameObject.SetActive(advancedOptionsOpen);
    }
}
