/*
 * Runs the museum's display narration, display text, the shared background music and a map
 * networking flag for every Photon client. Start fills two byte-keyed dictionaries, keys 0 to 4,
 * from the inspector lists, so each list needs at least five entries in that order. Each networked
 * action has a sender (Call…RPC, Networked… or Host…) that sends a telegram under a name bound in
 * LazyRegister, and every receiver runs the matching method on its own copy. The receivers change
 * shared state: the current display sound, text object and active button, and the music flags.
 * Local variants make the same changes without sending anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class MuseumInteractionManager : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// PlayMusic, EnableMusic, DisableMusic and ResumeCurrentMusic use this without a null check,
    /// so it must be assigned before any of them runs.
    /// </summary>
    public MusicMuseumButton currentMusic;

    [Tooltip("Make sure these are in the same order as the DisplaysEnum!")]
    [SerializeField]
    private List<MusicMuseumButton> musicButtons;

    /// <summary>
    /// These three buttons act as paired toggles: stopping or disabling music releases enableMusic,
    /// enabling releases disableMusic, and unmuting through PlayMusic releases muteButton.
    /// </summary>
    [SerializeField]
    private PhysicalMuseumButton muteButton;

    [SerializeField]
    private PhysicalMuseumButton enableMusic;

    [SerializeField]
    private PhysicalMuseumButton disableMusic;

    /// <summary>
    /// A display's position in this list, and in displayTextObjectsList, is the byte key used for
    /// it in the dictionaries.
    /// </summary>
    [Tooltip("Make sure these are in the same order as the DisplaysEnum!")]
    [SerializeField]
    private List<AudioSource> displayAudioSourcesList;

    [SerializeField]
    private List<GameObject> displayTextObjectsList;

    /// <summary>
    /// Filled once in Start; a key outside 0–4 is ignored by PlaySound and EnableDisplayText
    /// because both use TryGetValue.
    /// </summary>
    private Dictionary<byte, AudioSource> displayAudioDictionary;
    private Dictionary<byte, GameObject> displayTextDictionary;
    /// <summary>
    /// Set by PlaySound or PlaySoundLocal and cleared only by StopCurrentSound, so it stays set
    /// after a clip finishes on its own.
    /// </summary>
    public AudioSource currentDisplaySound { get; private set; }
    public GameObject currentDisplayTextObject { get; private set; }
    /// <summary>
    /// Set by SetActiveButton. DeactivateCurrentDisplay switches the button off if it is active but
    /// leaves it assigned.
    /// </summary>
    public NANDButton currentDisplayActiveButton { get; private set; }
    public bool isMusicDisabled { get; set; }
    public bool isMusicMuted { get; set; }
    public static int numObjectsInScene { get; set; }
    /// <summary>
    /// True from PlaySound until the coroutine waits out the clip length.
    /// </summary>
    public bool isHostDisplayActive { get; private set; }
    public bool isMapNetworked { get; private set; }

    /// <summary>
    /// Cached wait for the latest clip's length, replaced on every PlaySound.
    /// </summary>
    WaitForSeconds displayAudioLength;

    /// <summary>
    /// Each name must match, character for character, the string passed to SendTelegram. The Action
    /// cast sets the payload type: byte for PlaySound and EnableDisplayText, NANDButton for
    /// SetActiveButton, none for the rest.
    /// </summary>
    public void LazyRegister ()
    {
        Telegram.Register (
            "MuseumInteractionManager_PlaySound",
            photonView,
            (Action<byte>)PlaySound
        );

        Telegram.Register (
            "MuseumInteractionManager_SetHostDisplayInactive",
            photonView,
            (Action)SetHostDisplayInactive
        );

        Telegram.Register (
            "MuseumInteractionManager_SetActiveButton",
            photonView,
            (Action<NANDButton>)SetActiveButton
        );

        Telegram.Register (
            "MuseumInteractionManager_EnableDisplayText",
            photonView,
            (Action<byte>)EnableDisplayText
        );

        Telegram.Register (
            "MuseumInteractionManager_DeactivateCurrentDisplay",
            photonView,
            (Action)DeactivateCurrentDisplay
        );

        Telegram.Register (
            "MuseumInteractionManager_StopCurrentMusic",
            photonView,
            (Action)StopCurrentMusic
        );

        Telegram.Register (
            "MuseumInteractionManager_ResumeCurrentMusic",
            photonView,
            (Action)ResumeCurrentMusic
        );

        Telegram.Register (
            "MuseumInteractionManager_ToggleMapNetworking",
            photonView,
            (Action)ToggleMapNetworking
        );
    }

    void Start ()
    {
        // Starts the initial track unless it is already playing.
        if (currentMusic != null && !currentMusic.source.isPlaying)
        {
            currentMusic.source.Play ();
        }
        currentDisplayActiveButton = null;

        displayAudioDictionary = new Dictionary<byte, AudioSource> ();
        displayTextDictionary = new Dictionary<byte, GameObject> ();

        // These keys double as list indices. A list with fewer than five entries makes the indexer
        // throw ArgumentOutOfRangeException here, and the remaining entries are not added.
        byte medieval = 0;
        byte experiment = 1;
        byte ia = 2;
        byte map = 3;
        byte personalModel = 4;

        displayAudioDictionary.Add (
            medieval,
            displayAudioSourcesList[(int)medieval]
        );

        displayAudioDictionary.Add (
            experiment,
            displayAudioSourcesList[(int)experiment]
        );

        displayAudioDictionary.Add (
            ia,
            displayAudioSourcesList[(int)ia]
        );

        displayAudioDictionary.Add (
            map,
            displayAudioSourcesList[(int)map]
        );

        displayAudioDictionary.Add (
            personalModel,
            displayAudioSourcesList[(int)personalModel]
        );

        displayTextDictionary.Add (
            medieval,
            displayTextObjectsList[(int)medieval]
        );

        displayTextDictionary.Add (
            experiment,
            displayTextObjectsList[(int)experiment]
        );

        displayTextDictionary.Add (
            ia,
            displayTextObjectsList[(int)ia]
        );

        displayTextDictionary.Add (
            map,
            displayTextObjectsList[(int)map]
        );

        displayTextDictionary.Add (
            personalModel,
            displayTextObjectsList[(int)personalModel]
        );
    }
    #region PlaySound
    /// <summary>
    /// The int is cast to byte, so in the default unchecked context 258 becomes 2.
    /// RpcTarget.AllBuffered is Photon's target for all clients, the sender included, with the call
    /// kept for players who join later.
    /// </summary>
    public void CallPlaySoundRPC (int displayAudioIndex)
    {
        photonView.SendTelegram (
            "MuseumInteractionManager_PlaySound",
            RpcTarget.AllBuffered,
            (byte)displayAudioIndex
        );
    }

    /// <summary>
    /// An unknown key does nothing. A known key plays its source, raises isHostDisplayActive and
    /// starts a timer for the clip's length. A sound that was already playing is not stopped here.
    /// </summary>
    public void PlaySound (byte currentDisplayAudioByte)
    {
        AudioSource chosenAudioSource;

        if (displayAudioDictionary.TryGetValue (
            currentDisplayAudioByte,
            out chosenAudioSource
        ))
        {
            currentDisplaySound = chosenAudioSource;
            currentDisplaySound.Play ();
            isHostDisplayActive = true;
            // A clip 12.5 seconds long gives a wait of 12.5 seconds before the flag clears.
            displayAudioLength = new WaitForSeconds (
                currentDisplaySound.clip.length
            );
            StartCoroutine (SetHostDisplayInactiveOnceAudioEnds ());
        }
    }

    /// <summary>
    /// Plays on this client only; it neither raises isHostDisplayActive nor starts the timer.
    /// </summary>
    public void PlaySoundLocal (AudioSource audioSource)
    {
        currentDisplaySound = audioSource;
        currentDisplaySound.Play ();
    }

    IEnumerator SetHostDisplayInactiveOnceAudioEnds ()
    {
        // Every client runs its own timer and clears its own flag when the clip ends.
        yield return displayAudioLength;
        SetHostDisplayInactive ();
    }
    void SetHostDisplayInactive ()
    {
        isHostDisplayActive = false;
    }
    #endregion PlaySound

    #region ActiveButton
    /// <summary>
    /// NANDButton's Serialize writes only the button's Id byte.
    /// </summary>
    public void CallSetActiveButtonRPC (NANDButton buttonPressed)
    {
        photonView.SendTelegram (
          "MuseumInteractionManager_SetActiveButton",
          RpcTarget.AllBuffered,
          buttonPressed
        );
    }

    public void SetActiveButton (NANDButton buttonPressed)
    {
        currentDisplayActiveButton = buttonPressed;
    }
    #endregion ActiveButton
    #region DisplayText
    /// <summary>
    /// Same int-to-byte cast as CallPlaySoundRPC.
    /// </summary>
    public void CallEnableDisplayTextRPC (int displayTextIndex)
    {
        photonView.SendTelegram (
            "MuseumInteractionManager_EnableDisplayText",
            RpcTarget.AllBuffered,
            (byte)displayTextIndex
        );
    }

    /// <summary>
    /// Shows the chosen text object and records it; a text object shown earlier stays active until
    /// DeactivateCurrentDisplay hides the recorded one.
    /// </summary>
    public void EnableDisplayText (byte displayTextByte)
    {
        GameObject chosenTextObject;

        if (displayTextDictionary.TryGetValue (
            displayTextByte,
            out chosenTextObject
        ))
        {
            chosenTextObject.SetActive (true);
            currentDisplayTextObject = chosenTextObject;
        }
    }

    public void EnableDisplayTextLocal (GameObject displayTextObject)
    {
        displayTextObject.SetActive (true);
        currentDisplayTextObject = displayTextObject;
    }
    #endregion DisplayText
    #region DeactivateCurrentDisplay
    public void CallDeactivateCurrentDisplayRPC ()
    {
        photonView.SendTelegram (
            "MuseumInteractionManager_DeactivateCurrentDisplay",
            RpcTarget.AllBuffered
        );
    }

    /// <summary>
    /// Hides the recorded text and forgets it, stops and forgets the sound, and sends the active
    /// button's deactivate call if that button is still on.
    /// </summary>
    void DeactivateCurrentDisplay ()
    {
        if (currentDisplayTextObject != null)
        {
            currentDisplayTextObject.SetActive (false);
            currentDisplayTextObject = null;
        }

        if (currentDisplaySound != null)
        {
            StopCurrentSound ();
        }

        if (currentDisplayActiveButton != null)
        {
            if (currentDisplayActiveButton.isActive)
            {
                currentDisplayActiveButton.CallDeactivateRPC (currentDisplayActiveButton.photonView);
            }
        }
    }

    /// <summary>
    /// Same steps as DeactivateCurrentDisplay, but the button is switched off directly on this
    /// client.
    /// </summary>
    public void DeactivateCurrentDisplayLocal ()
    {
        if (currentDisplayTextObject != null)
        {
            currentDisplayTextObject.SetActive (false);
            currentDisplayTextObject = null;
        }

        if (currentDisplaySound != null)
        {
            StopCurrentSound ();
        }

        if (currentDisplayActiveButton != null)
        {
            if (currentDisplayActiveButton.isActive)
            {
                currentDisplayActiveButton.Deactivate ();
            }
        }
    }

    /// <summary>
    /// Clearing the field after Stop makes later deactivations skip the sound step.
    /// </summary>
    private void StopCurrentSound ()
    {
        if (currentDisplaySound != null)
        {
            currentDisplaySound.Stop ();
            currentDisplaySound = null;
        }
    }
    #endregion DeactivateCurrentDisplay
    #region Music
    /// <summary>
    /// Only the master client sends; on other clients the call does nothing.
    /// </summary>
    public void HostStopCurrentMusic ()
    {
        if (CheckIfHost ())
        {
            NetworkedStopCurrentMusic ();
        }
    }

    public void NetworkedStopCurrentMusic ()
    {
        photonView.SendTelegram (
            "MuseumInteractionManager_StopCurrentMusic",
            RpcTarget.AllBuffered
        );
    }

    /// <summary>
    /// Acts only while music is enabled, so a repeated or replayed call changes nothing. It also
    /// marks music disabled and releases the enable button.
    /// </summary>
    public void StopCurrentMusic ()
    {
        if (currentMusic != null && !isMusicDisabled)
        {
            currentMusic.source.Stop ();
            isMusicDisabled = true;
            enableMusic.ButtonUnPress (true);
        }
    }

    /// <summary>
    /// Stop rather than Pause, so a later Play starts the track from the beginning. This is local
    /// only and leaves isMusicDisabled unchanged.
    /// </summary>
    public void MuteCurrentMusic ()
    {
        if (currentMusic != null)
        {
            currentMusic.source.Stop ();
            isMusicMuted = true;
        }
    }

    /// <summary>
    /// Choosing another track releases the old button, stops the old source and starts the new one
    /// only while music is enabled. Choosing the current track again does not restart it. While
    /// music is enabled, both cases clear the mute flag and release the mute button.
    /// </summary>
    public void PlayMusic (MusicMuseumButton newMusic)
    {
        // Reads currentMusic.name, so currentMusic must already be set.
        Debug.Log ("New Music: " + newMusic.name + ", Old Music: " + currentMusic.name);

        if (newMusic != currentMusic)
        {
            currentMusic.ButtonUnPress (true);
            currentMusic.source.Stop ();
            currentMusic = newMusic;
            if (!isMusicDisabled)
            {
                newMusic.source.Play ();
            }
        }

        if (!isMusicDisabled)
        {
            isMusicMuted = false;
            muteButton.ButtonUnPress (true);
        }
    }

    /// <summary>
    /// Master client only. The current track restarts only if it is not muted.
    /// </summary>
    public void EnableMusic ()
    {
        if (CheckIfHost ())
        {
            isMusicDisabled = false;
            disableMusic.ButtonUnPress (true);
            if (!isMusicMuted)
            {
                currentMusic.source.Play ();
            }
        }
    }

    public void DisableMusic ()
    {
        if (CheckIfHost ())
        {
            isMusicDisabled = true;
            enableMusic.ButtonUnPress (true);
            currentMusic.source.Stop ();
        }
    }

    /// <summary>
    /// Pause keeps the playback position, so ResumeCurrentMusic continues from there.
    /// </summary>
    public void PauseCurrentMusic ()
    {
        if (currentMusic != null)
        {
            currentMusic.source.Pause ();
        }
    }

    public void HostResumeCurrentMusic ()
    {
        if (CheckIfHost ())
        {
            NetworkedResumeCurrentMusic ();
        }
    }

    public void NetworkedResumeCurrentMusic ()
    {
        photonView.SendTelegram (
            "MuseumInteractionManager_ResumeCurrentMusic",
            RpcTarget.AllBuffered
        );
    }

    /// <summary>
    /// Always clears the mute flag, but restarts the source only while music is enabled.
    /// </summary>
    public void ResumeCurrentMusic ()
    {
        isMusicMuted = false;

        if (!isMusicDisabled)
        {
            currentMusic.source.Play ();
        }
    }

    private bool CheckIfHost ()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Non-master clients are ignored; this is not sent over the network.
    /// </summary>
    public void HostSetCurrentMusic (MusicMuseumButton music)
    {
        if (CheckIfHost ())
        {
            PlayMusic (music);
        }
    }

    #endregion Music
    #region Map Networking
    public void CallToggleMapNetworkingRPC ()
    {
        photonView.SendTelegram (
            "MuseumInteractionManager_ToggleMapNetworking",
            RpcTarget.AllBuffered
        );
    }

    /// <summary>
    /// Flips the flag on each receiving client. Because the call is buffered, a late joiner replays
    /// every toggle in order: after three toggles it flips three times and ends true, like everyone
    /// else.
    /// </summary>
    void ToggleMapNetworking ()
    {
        if (!isMapNetworked)
        {
            isMapNetworked = true;
        }
        else
        {
            isMapNetworked = false;
        }
    }

    /// <summary>
    /// While the map is networked, the text object is always shown. Otherwise it is hidden only if
    /// activeInHierarchy is true, so an object whose parent is inactive keeps its own active flag.
    /// </summary>
    public void ToggleMapStatus (GameObject textObject)
    {
        if (isMapNetworked)
        {
            textObject.SetActive (true);
            return;
        }

        if (textObject.activeInHierarchy)
        {
            textObject.SetActive (false);
        }
    }
    #endregion Map Networking

}
