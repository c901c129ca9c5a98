/*
 * Keeps a nametag in step with the local player: it shows the Photon nickname, sets the host icon
 * at Start from master-client status, hides the name canvas while either confirmation window is
 * open, and in mini-menu mode colours the name and toggles voice icons from the Photon Voice
 * recorder.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using Photon.Voice.PUN;

public class WatchNametagManager : VXRLCallbacks
{
    [Tooltip("Holds the Name for the Player")]
    [SerializeField]
    private GameObject usernameCanvas;
    [SerializeField]
    private TextMeshProUGUI nickname;
    [SerializeField]
    private GameObject confirmExitWindow;
    [SerializeField]
    private GameObject confirmCloseWindow;

    [Header("Icons")]
    [SerializeField]
    private GameObject talkingImg;
    [SerializeField]
    private GameObject mutedImg;
    [SerializeField]
    private GameObject hostImg;

    // Start is called before the first frame update
    void Start()
    {
        OnNickNameChanged();
        if (hostImg)
        {
            // Set only here, so role changes after Start leave the icon unchanged.
            hostImg.SetActive(PhotonNetwork.IsMasterClient);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Toggles when "a confirm window is open" equals the canvas state; with the exit window
        // open and the canvas shown both are true, so the canvas hides.
        if ((confirmExitWindow.activeSelf || confirmCloseWindow.activeSelf) == usernameCanvas.activeSelf)
        {
            usernameCanvas.SetActive(!usernameCanvas.activeSelf);
        }

        // The canvas check above runs in every mode; voice state below runs only in mini-menu
        // mode.
        if (!VXRLMenu.MiniMenu) return;

        // No voice client, no recorder or transmit off all count as muted and turn the name red;
        // talking needs an average amplitude above 0.001.
        bool isMuted = 
            PunVoiceClient.Instance == null ||
            PunVoiceClient.Instance.PrimaryRecorder == null ||
            !PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled;
        
        bool isTalking = 
            !isMuted &&
            PunVoiceClient.Instance != null &&
            PunVoiceClient.Instance.PrimaryRecorder != null &&
            PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled &&
            PunVoiceClient.Instance.PrimaryRecorder.LevelMeter.CurrentAvgAmp > 0.001f;

        if (nickname)
        {
            nickname.color = 
                isMuted ? Color.red :
                isTalking ? new UnityEngine.Color(17f/255f, 114f/255f, 186f/255f) :
                Color.white;
        }

        if (mutedImg)
        {
            mutedImg.SetActive(isMuted);
        }

        if (talkingImg)
        {
            talkingImg.SetActive(!isMuted && isTalking);
        }
    }

    public override void OnNickNameChanged()
    {
        this.nickname.text = PhotonNetwork.NickName;
    }
}
