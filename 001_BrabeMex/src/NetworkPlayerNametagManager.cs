using System.Collections;
using Photon.Pun;
using Photon.Voice.PUN;
using UnityEngine;
using NaughtyAttributes;
using TMPro;
using UMA;
using BrabeMex.Startup;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Voice.Unity;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkPlayerNametagManager : MonoBehaviourPunCallbacks , IPunObservable
{
    //In Scene
    [SerializeField] private GameObject nameTagParent;
    [Tooltip("Holds the Name for the Player")]
    [SerializeField] private TextMeshProUGUI nickname;

    [Header("Simulate Talking")]
    public BlendShapeSpeak blendSpeak;
    private bool talking;

    [Header("Icons")] 
    [SerializeField] private GameObject talkingImg;
    [SerializeField] private GameObject mutedImg;
    [SerializeField] private GameObject hostImg;
    [SerializeField] private GameObject headsetOffImg;
    [SerializeField] private GameObject noPermImg;
    [SerializeField] private GameObject coHostImg;

    private bool headsetOff = false;
    
    public bool IsMuted { get; private set; } =
        false; // Mirrors the owning player's "IsMuted" custom property
    [ShowNativeProperty]
    public bool IsTalking { get => isTalkingInternal; }
    [ShowNativeProperty] 
    public bool IsHeadsetOff { get => headsetOff; }
    private bool isTalkingInternal;
    private bool hasMicPermission;
    private double lastHeadsetUpdateRealtime;
    private bool hasHeadsetTimeoutBaseline;
    private const double HeadsetUpdateTimeoutSeconds = 3;

    void Start()
    {
        // The baseline is set here only when no packet has arrived yet, so a packet received
        // before Start is not overwritten and a new tag is not timed out straight away.
        if (!hasHeadsetTimeoutBaseline)
        {
            lastHeadsetUpdateRealtime = Time.realtimeSinceStartupAsDouble;
            hasHeadsetTimeoutBaseline = true;
        }
        StartCoroutine(Speak());
        nickname.text = photonView.Controller.NickName;
        if (hostImg)
            hostImg.SetActive(photonView.Controller.IsMasterClient && !photonView.IsMine);
        // If not MasterClient (if not host) and the room explicitly disallows unmuting, then mute the player
        if (!PhotonNetwork.IsMasterClient &&
            (PhotonNetwork.CurrentRoom.CustomProperties["CanUnmute"] as bool? ?? true) == false)
            PhotonPlayerDataHolder.SetPlayerData(PhotonNetwork.LocalPlayer, "IsMuted",
                true); // Clients in room must be muted
        
        // Apply the current mute and co-host state of the owning player
        SetIsMuted(photonView.Owner);
        SetIsCoHost(photonView.Owner);
    }

    /// <summary>
    /// Drives the blend-shape speaking animation while this player is talking
    /// </summary>
    /// <returns></returns>
    IEnumerator Speak()
    {
        // Runs for the object's lifetime and drives the mouth shape each frame; it reads the local
        // recorder's level, not the remote voice.
        while (true)
        {
            if (blendSpeak != null)
            {
                if (talking || isTalkingInternal)
                {
                    blendSpeak
                    .SetSpeaking(true,
                        PunVoiceClient.Instance.PrimaryRecorder.LevelMeter.CurrentAvgAmp); // No need for a normalized value because it's getting passed through a Clamp01 anyway
                }

                else
                    blendSpeak.SetSpeaking(false, 0f);
            }

            yield return null;
        }
    }

    public void ToggleMute()
    {
        bool isRecording = 
            // IsTransmitting
            PunVoiceClient.Instance != null &&
            PunVoiceClient.Instance.PrimaryRecorder != null && 
            PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled;
        
        // If the player is not allowed to unmute, don't allow user to unmute
        // Host can always unmute
        if (!PhotonNetwork.IsMasterClient && !isRecording &&
            (PhotonNetwork.LocalPlayer.CustomProperties["CanUnmute"] as bool? ?? true) == false)
        {
            return; // This player is not allowed to unmute themselves due to the host having chosen to keep them muted for the session
        }
        
        // Writing the current transmit state toggles it: transmitting becomes IsMuted true. The
        // property update callback then applies it to the recorder.
        PhotonPlayerDataHolder.SetPlayerData(PhotonNetwork.LocalPlayer, "IsMuted", isRecording);
    }
    
    // When a property is updated for the player this nametag is linked to
    // Realtime calls this method as a player register callback of OnPlayerPropertiesUpdate passed into Client.AddCallbackTarget(this);
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        // Property updates for all players arrive on every tag; each tag reacts only to its own
        // view's owner.
        if (targetPlayer != photonView.Owner)
            return;//Dont-want-to process for another player 
        
        SetIsMuted(targetPlayer);
        SetIsCoHost(targetPlayer);
    }
    
    void SetIsMuted(Player targetPlayer)
    {
        IsMuted = targetPlayer.CustomProperties.TryGetValue("IsMuted", out var mutedValue) && mutedValue is bool && (bool)mutedValue;
        
        // Mute state is stored for every player's tag, but only the local player's recorder is
        // switched on or off.
        if (!targetPlayer.IsLocal) 
            return;//Dont-want-to process for another player
        
        //Set the Audio properties for the Current local player
        PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled = !IsMuted;
        PunVoiceClient.Instance.PrimaryRecorder.RecordingEnabled = !IsMuted;
        // Listeners get the transmit state, which is the inverse of IsMuted.
        OnMicMuteStatusChanged?.Invoke(PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled);
    }
    void SetIsCoHost(Player targetPlayer)
    {
        if (coHostImg)
            coHostImg.SetActive(
                targetPlayer.CustomProperties.TryGetValue("IsCoHost", out var coHostValue) && coHostValue is bool &&
                (bool)coHostValue);
    }
    
    // Delegate to set UI listeners active/inactive in response to whether or not microphone is transmitting
    public delegate void OnMuteMicDelegate(bool status);
    public OnMuteMicDelegate OnMicMuteStatusChanged;

    private void Update()
    {
        // Always update in a solo session for the mike button to indicate elsewhere in the UI if it's telling to the host/co-host or others
        if (!PhotonNetwork.InRoom ||
            PhotonNetwork.CurrentRoom.PlayerCount == 1) // Also always update to support local context UI
            isTalkingInternal = PunVoiceClient.Instance != null &&
                                PunVoiceClient.Instance.PrimaryRecorder != null && 
                                PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled && PunVoiceClient.Instance.PrimaryRecorder.LevelMeter.CurrentAvgAmp > talkingAmplitudeThreshold; // Which GameObject is talking visually
        
        // The player's own tag is always hidden; the HideNameTags setting hides the others too.
        bool showTags = !photonView.IsMine && !LocalPlayerManager.GetInstance.HideNameTags;
        if(nameTagParent.activeSelf != showTags)
            nameTagParent.SetActive(showTags);
        
        if (!showTags)
            return;
        
        // If no update arrived for more than 3 seconds, treat the headset as off
        if (headsetOff)
            return;
        double elapsedSinceHeadsetUpdate = Time.realtimeSinceStartupAsDouble - lastHeadsetUpdateRealtime;
        // Example: last packet at 100.0 s realtime, now 103.5 s, elapsed 3.5 > 3, so the tag
        // switches to headset off.
        headsetOff = elapsedSinceHeadsetUpdate > HeadsetUpdateTimeoutSeconds;
        if (!headsetOff) return;
        
        if (nickname)
            nickname.color = Color.gray;
        if (headsetOffImg)
            headsetOffImg.SetActive(!photonView.IsMine);

        if (noPermImg)
            noPermImg.SetActive(false);
        if (mutedImg)
            mutedImg.SetActive(false);
        if (talkingImg)
            talkingImg.SetActive(false);
    }
    
    private const float talkingAmplitudeThreshold = 0.001f;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {//When i send my data for Other People 
            // When writing, it's to my own player which is a local object, so recording data from the local audio source
            isTalkingInternal = PunVoiceClient.Instance != null &&
                                PunVoiceClient.Instance.PrimaryRecorder != null && 
                                PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled && PunVoiceClient.Instance.PrimaryRecorder.LevelMeter.CurrentAvgAmp > talkingAmplitudeThreshold; // Which GameObject is talking visually
            
            // Wrapping by float.MaxValue keeps the cast to float finite; the receiver reads this
            // value only to keep the stream order and does not use it.
            var time = (float) (PhotonInterpolationClock.Time % float.MaxValue);
            // Field order is the wire contract: nickname, talking, time, headset-off, mic
            // permission. The read branch must take them in exactly this order and type or every
            // later cast fails.
            stream.SendNext(PhotonNetwork.NickName);
            stream.SendNext(isTalkingInternal); // TransmitEnabled
            stream.SendNext(time);
            stream.SendNext(!VXRLDeviceManager.HeadsetOn); // headsetOff is whether or not I am off
            // If Account Is Null, consider as not having mic permission
            stream.SendNext(VXRAccount.Instance != null && VXRAccount.Instance.HasMicPermission);
            return; // Stop now before reading
        }
        {//When I get into the Room and ready to get InputData
            nickname.text = (string)stream.ReceiveNext();
            // The sender sends its raw talking flag; the owner's mute property is applied here, so
            // a muted player never shows as talking even while their meter is above threshold.
            isTalkingInternal = (bool) stream.ReceiveNext() && !IsMuted;
            var time = (float) stream.ReceiveNext(); // Unused
            headsetOff = (bool) stream.ReceiveNext();
            hasMicPermission = (bool) stream.ReceiveNext();
            // Each received packet restarts the headset timeout that Update checks, so a remote
            // tag greys out once packets stop for more than HeadsetUpdateTimeoutSeconds.
            lastHeadsetUpdateRealtime = Time.realtimeSinceStartupAsDouble;
            hasHeadsetTimeoutBaseline = true;

            // VRC Lite Theme colors: headsetOff (grey) > noMicPerm (yellow) > muted (red) > talking (blue) > white
            if (nickname)
                nickname.color = headsetOff ? Color.gray : !hasMicPermission ? Color.yellow : IsMuted ? Color.red : isTalkingInternal ? new Color(0.06666667f, 0.44705883f, 0.7294118f) : Color.white;
            if (isTalkingInternal != talking)
            {
                talking = isTalkingInternal;
            }
            
            // Update displayed icons if headsetOff changed above
            if (headsetOffImg)
                headsetOffImg.SetActive(headsetOff);
            if (noPermImg)
                noPermImg.SetActive(!headsetOff && !hasMicPermission);
            if (mutedImg)
                mutedImg.SetActive(!headsetOff && hasMicPermission && IsMuted);
            if (talkingImg)
                talkingImg.SetActive(!headsetOff && !IsMuted && isTalkingInternal);
            
        }
    }
}
