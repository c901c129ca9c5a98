using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using BrabeMex.Startup;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkJoinScene : MonoBehaviourPunCallbacks
{
    [SerializeField] private bool manualOverride;
    [SerializeField, ShowIfAttribute(nameof(manualOverride))] private string manualOverrideRoomName;
    [SerializeField] private bool randomize;

    /// <summary>
    /// The inspector shows the live room name while playing in a room, otherwise the name that
    /// would be used.
    /// </summary>
    [ShowNativeProperty] private string DevRoomName => (Application.isPlaying && PhotonNetwork.InRoom)?PhotonNetwork.CurrentRoom.Name:GetRoomName(true);
    
    /// <summary>
    /// With displayOnly set, a randomized name returns "Random" so the preview does not roll a new
    /// number each time.
    /// </summary>
    public string GetRoomName(bool displayOnly = false)
    {
        string roomName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " InternalDevRoom"; //Naming convention for editor internal dev
        if (manualOverride && !string.IsNullOrEmpty(manualOverrideRoomName)) //Check for room name override
        {
            roomName = manualOverrideRoomName;
        }
        if (randomize) //Randomize the room name to create a new room each time
        {
            if (displayOnly)
            {
                return "Random";
            }
                
            // Appends 0 to 9998, since the upper bound of Random.Range for ints is exclusive, so
            // "Lab InternalDevRoom" can become "Lab InternalDevRoom4821".
            roomName += Random.Range(0, 9999).ToString();
        }
            
        return roomName;
    }
    
    
    /// <summary>
    /// Builds a new options object on each read, so nicknames are read at the moment it is used.
    /// </summary>
    public RoomOptions RoomOptions => new()
        {
            CustomRoomProperties = new Hashtable()
            {
                {"CustomName", PhotonNetwork.LocalPlayer.NickName + "'s Dev Room"},
                {"HostName", PhotonNetwork.LocalPlayer.NickName},
                {"IsPrivate", true},
                {"Can3DPen", true},
                {"CanSpawnableSpawn", true},
                {"CanSpawnableUse", true},
                {"CanUnmute", true},
                {"MuteNewUsers", false},
                {"Is3DVoice", false},
                {"IsMovementFrozen", false}
            },
            MaxPlayers = 30,
            IsVisible = false
        };
    
    /// <summary>
    /// Ask for permissions to use the mic at app start, but don't bug user if they said no.
    /// Android only - on oculus os, will give a warning if called twice. Note that the android kernels will not allow
    /// this function to be called again if permissions are already known. 
    /// </summary>
    public void MicPermissions()
    {
        // Returns early once the account records that the user was asked, so a refusal does not
        // lead to a second prompt.
        if(VXRAccount.Instance && VXRAccount.Instance.WasAskedAboutMic)
            return;
        if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.RECORD_AUDIO"))
        {
            if (VXRAccount.Instance)
            {
                UnityEngine.Android.Permission.RequestUserPermission("android.permission.RECORD_AUDIO", VXRAccount.Instance.MicCallback);
            }
                
            else //Don't know why it wouldn't be instantiated, but a fallback in case
                UnityEngine.Android.Permission.RequestUserPermission("android.permission.RECORD_AUDIO");
            
        }
    }

}
