/*
 * Looks up a typed room code among all rooms held by OfficialRoomListHolder and shows one of three
 * screens: room not found, room found and joinable, or room found with a PIN prompt. A single
 * roomUI listing is reused for every lookup. ResetRoomUI hides it and clears its join listeners,
 * and then OpenConfirmation fills it with the matching room. If a PIN was entered, SetLatestPIN
 * must run before OpenConfirmation, because the room's PIN is compared against the stored value.
 */
using Photon.Realtime;
using TMPro;
using UnityEngine;
using BrabeMex.Startup;

public class RoomCodeConfirmationScreen : MonoBehaviour
{
    [SerializeField] private RoomListingTwo roomUI;
    [SerializeField] private TextMeshProUGUI pinFoundHeader;
    [SerializeField] private TextMeshProUGUI roomFoundHeader;
    public GameObject foundScreen;
    public GameObject notFoundScreen;
    public GameObject needPINScreen;
    [SerializeField] private GameObject confirm;
    /// <summary>
    /// Last PIN passed to SetLatestPIN; it is null until set and is kept across lookups.
    /// </summary>
    private string latestPIN;

    public void SetLatestPIN(string pin)
    {
        latestPIN = pin;
    }

    public void OpenConfirmation(string inputCode)
    {
        if (!roomUI)
        {
            return;
        }

        ResetRoomUI();
        bool roomExists = false;

        // The match is an exact, case-sensitive comparison of the room name with the code, and the
        // first match wins.
        foreach (RoomInfo roomInfo in OfficialRoomListHolder.Instance.GetAllAvailableRoomList)
        {
            Debug.Log(roomInfo.Name);

            if (roomInfo.Name != inputCode)
            {
                continue;
            }

            roomUI.Init(roomInfo, null, null);
            roomUI.gameObject.SetActive(true);
            roomExists = roomUI.gameObject.activeSelf &&
                         roomUI.GetRoomInfo != null;
            break;
        }

        // This is true when there is no room, when the room has no PIN property or an empty one,
        // or when its PIN equals latestPIN. It is false only when a non-empty PIN differs from
        // latestPIN, e.g. room PIN "1234" with latestPIN null gives false, so the PIN screen
        // shows. Testing !roomExists first keeps GetRoomInfo from being read when no room matched.
        bool requiresPIN = !roomExists ||
                           !roomUI.GetRoomInfo.CustomProperties.TryGetValue(RoomProperty.RoomPIN,
                               out object roomPIN) ||
                           string.IsNullOrEmpty(roomPIN.ToString()) ||
                           roomPIN.ToString() == latestPIN;

        if (roomExists && !requiresPIN)
        {
            VXRLTranslationHandler.TranslateImmediate(pinFoundHeader, "vxrlmenu_roomcode_enter_pin", inputCode);
        }
        else if (roomExists && requiresPIN)
        {
            VXRLTranslationHandler.TranslateImmediate(roomFoundHeader, "vxrlmenu_roomcode_join", inputCode);
        }

        needPINScreen.SetActive(roomExists && !requiresPIN);
        foundScreen.SetActive(roomExists && requiresPIN);
        notFoundScreen.SetActive(!roomExists);

        // The room's module download starts only for a joinable room whose listing shows its
        // sameVersion marker as active.
        if (roomExists && requiresPIN && roomUI.sameVersion.activeSelf)
        {
            string moduleID = roomUI.GetRoomInfo.CustomProperties[RoomProperty.ModuleID].ToString();
            OfficialModuleListHolder.Modules[moduleID].Download();
        }

        confirm.SetActive(true);
    }

    public void ResetRoomUI()
    {
        if (!roomUI)
        {
            return;
        }

        // Clearing every join listener keeps handlers from an earlier room from firing on the next
        // join click.
        roomUI.gameObject.SetActive(false); 
        roomUI.joinButton.onClick.RemoveAllListeners();
    }
}
