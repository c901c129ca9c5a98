/*
 * Writes a localised description of the current Photon room into roomInfo each time the object is
 * enabled, chosen from the room's name: code with or without PIN, dev room, singleplayer, or
 * offline. In the lobby scene nothing is written and the text stays as it was.
 */
using Photon.Pun;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WatchRoomCode : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI roomInfo;

    private void OnEnable()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == BrabeMex.Startup.VXRLJoinState.LobbySceneName)
        {
            return;
        }

        // Outside a room the name is empty, which falls through to the offline text.
        Photon.Realtime.Room room = PhotonNetwork.CurrentRoom;
        string roomName = room?.Name ?? "";

        // Get PIN from custom property
        string pin = "";
        // A PIN is read only for six-character names starting with 'A' that carry a RoomPIN
        // property.
        if (!string.IsNullOrEmpty(roomName) &&
            roomName.Length == 6 &&
            roomName[0] == 'A' &&
            room.CustomProperties.TryGetValue("RoomPIN", out object pinObj))
        {
            pin = pinObj.ToString();
        }

        // Build the translation directly based on what we have
        VXRLTranslation translation;
        
        // Length is checked before the dev-room and singleplayer tests, so any six-character name
        // shows as a code; for example a six-character name not starting with 'A' shows its code
        // without a PIN.
        if (roomName.Length == 6)
        {
            // 6-letter code room
            if (string.IsNullOrEmpty(pin))
            {
                translation = new VXRLTranslation("vxrlwatch_info_room_code")
                    .WithParameters(roomName);
            }
            else
            {
                translation = new VXRLTranslation("vxrlwatch_info_code_pin")
                    .WithParameters(roomName, pin);
            }
        }
        else if (roomName.Contains("InternalDevRoom"))
        {
            translation = VXRLTranslation.AsPlainText("Dev Room");
        }
        else if (roomName.StartsWith("Singleplayer"))
        {
            translation = new VXRLTranslation("common_singleplayer");
        }
        else
        {
            translation = new VXRLTranslation("common_offline");
        }

        // Use TranslateImmediate since we're applying the final text directly
        VXRLTranslationHandler.TranslateImmediate(roomInfo, translation);
    }
}
