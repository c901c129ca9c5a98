using System.Collections.Generic;
using UnityEngine;

public class BoomboxPlayer : MonoBehaviour
{
    [SerializeField] // is pointing to 0
    private int CurrentSong = 0;
    [SerializeField] // drag and drop audio in unity as an array
    List<AudioClip> Songs; // eg deuces is index 0, move on to clip next calls set audio clip at index 1 and so on until list of count
    [SerializeField] // drag and drop the audio source thats going to change it
    private AudioSource Player;
    [SerializeField] // drag the boombox text panel in and activate the singular right one
    List<GameObject> InfoPanels;
    [SerializeField]
    bool Randomize = false;

    bool FirstTimePress = false; // so when we spawn the boombox the original song wont be skipped, it will skip if we press the button
    [SerializeField] // drag button boombox in
    PushablePhysicalButton boomButton;
    [SerializeField] // drag dial that controls boombox volume
    NewGrabbableDial dial;

    /// <summary>
    /// Playback starts at load, before any press.
    /// </summary>
    private void Awake()
    {
        if (Randomize == true)
        {

            // The int overload excludes the maximum, so any index from 0 to Count-1 can be picked.
            CurrentSong = Random.Range(0, Songs.Count);
        }

        Player.clip = Songs[CurrentSong]; // play audioclip at the current song (what we specified in inspector)
        Player.Play();
        for (int i = 0; i < InfoPanels.Count; i++)
        {
            InfoPanels[i].SetActive(false); // so he panels keep track with the radio stations
        }
        // InfoPanels must have at least as many entries as Songs, matched by index.
        InfoPanels[CurrentSong].SetActive(true);
    }

    /// <summary>
    /// Adding and removing the listener pair with enable and disable, so a disabled boombox ignores
    /// presses.
    /// </summary>
    private void OnEnable()
    {
        if (boomButton != null)
        {
            // whe n the boombox is enabled listen to the event
            boomButton.pressedEvent.AddListener(ChangeStation);
        }
    }

    private void OnDisable()
    {
        if (boomButton != null)
        {
            boomButton.pressedEvent.RemoveListener(ChangeStation);
        }
    }

    private void ChangeStation()
    {
        // The first call only sets the flag. Every later press advances one station.
        if (FirstTimePress == true)
        {
            // Wraps after the last clip: with 3 songs, index 2 goes back to 0.
            if (CurrentSong == Songs.Count - 1)
            {
                CurrentSong = 0;
            }
            else
            {
                CurrentSong++; // radio current song = 1 
            }

            Player.clip = Songs[CurrentSong]; // play audioclip at the current song (in this example 1)
            Player.Play();

            for (int i = 0; i < InfoPanels.Count; i++)
            {
                InfoPanels[i].SetActive(false); // so he panels keep track with the radio stations
            }
            InfoPanels[CurrentSong].SetActive(true);

        }
        FirstTimePress = true;
    }

    public void ChangeVolume()
    {
        // AudioSource volume spans 0 to 1, and the dial value is used as is.
        Player.volume = dial.GetCurrentValue(); // the dial's current value sets the volume of the player
    }
}
