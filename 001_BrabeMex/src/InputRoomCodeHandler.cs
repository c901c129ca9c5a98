/*
 * Mirrors a typed room code into text boxes, one character each, and enables submit only for a
 * full six-character code. It also highlights the box where the next character goes. Submitting
 * opens a confirmation screen with the typed text, and room-list updates fire updateResult while
 * that screen's found panel is showing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using static TMPro.TMP_Dropdown;
using UnityEngine.XR;

public class InputRoomCodeHandler : VXRLCallbacks
{
    public UnityEvent updateResult;

    [SerializeField] private Button submitButton;
    [SerializeField] private TextMeshProUGUI submitText;
    [SerializeField] private Image[] textBoxImages;
    [SerializeField] private TextMeshProUGUI[] textBoxes;
    [SerializeField] private NewVXRLInputField inputField;

    [SerializeField] private Color mainColor;
    [SerializeField] private Color selectedColor;


    public void UpdateCodeVisuals(string s)
    {
        for(int i = 0; i < textBoxes.Length; i++)
        {
            textBoxes[i].text = s.Length <= i ? "" : s[i].ToString();
        }

        // Submit requires exactly six characters and exactly six boxes.
        submitButton.interactable = s.Length == 6 && textBoxes.Length == 6 && textBoxes[5].text != "";
        submitText.color = submitButton.interactable ? Color.black : new Color(0, 0, 0, 0.5f);
    }

    public void SearchViaRoomCode()
    {
        VXRLMenu.Rooms.RoomCodeConfirmationScreen.OpenConfirmation(inputField.InputFieldText);
    }

    private void LateUpdate()
    {
        if (!inputField) return;
        int l = inputField.InputFieldText.Length;
        for (int i = 0; i < textBoxImages.Length; i++)
        {
            // Because && binds before ||, box i is highlighted when the length equals i, or when
            // the length exceeds i and it is the last box. With six boxes, length 2 highlights box
            // 2 and length 6 highlights box 5.
            textBoxImages[i].color = l == i || l > i && i == textBoxImages.Length - 1 ? selectedColor : mainColor;
        }
    }

    public override void OnUpdatedRoomList()
    {
        if (VXRLMenu.Rooms.RoomCodeConfirmationScreen.foundScreen.activeSelf)
            updateResult?.Invoke();
    }
}
