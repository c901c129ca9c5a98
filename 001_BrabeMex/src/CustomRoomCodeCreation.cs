/*
 * Lets the user enter a six-character room code that must begin with 'A' plus a four-character
 * PIN, shows the code padded with underscores, and enables the use button only when both pass
 * validation; UseCode then stores them and sets up the room.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CustomRoomCodeCreation : MonoBehaviour
{
    [SerializeField] private Button useCodeButton;
    [SerializeField] private TextMeshProUGUI useCodeText;
    [SerializeField] private TextMeshProUGUI shownCodeText;
    [SerializeField] private TextMeshProUGUI shownPinText;
    [SerializeField] private NewVXRLInputField codeField;
    [SerializeField] private NewVXRLInputField pinField;

    public string lastSavedCode;
    public string lastSavedPIN;

    public void CodeChanged(string code)
    {
        // Input not starting with 'A' gets an 'A' prefixed, e.g. "B" becomes "AB"; if that pushes
        // the text past six characters the last character is dropped. A lone "A" clears the field.
        if (code != "" && code != "A" && code[0] != 'A')
        {
            codeField.SetText("A" + codeField.InputFieldText, true);
            
            if (codeField.InputFieldText.Length > 6)
                codeField.SetText(codeField.InputFieldText.Remove(codeField.InputFieldText.Length-1), true);
        }
        else if (code == "A")
        {
            codeField.ClearText();
        }
        
        AddUnderscores(codeField.InputFieldText, shownCodeText, 6);

        ValidateInputs();
    }

    public void PINChanged(string pin)
    {
        ValidateInputs();
    }

    private void ValidateInputs()
    {
        useCodeButton.interactable = codeField.InputFieldText.Length == 6 && codeField.InputFieldText[0] == 'A' &&
                                     pinField.InputFieldText.Length == 4 &&
                                     BrabeMex.Network.RoomCodeManager.ValidateCode(codeField.InputFieldText);
        
        useCodeText.color = useCodeButton.interactable ? Color.black : new Color(0f, 0f, 0f, 0.5f);
    }

    public void UseCode()
    {
        // Repeats the ValidateInputs checks so calling UseCode with an incomplete code or PIN does
        // nothing.
        if (codeField.InputFieldText.Length == 6 && codeField.InputFieldText[0] == 'A' && 
            pinField.InputFieldText.Length == 4 && BrabeMex.Network.RoomCodeManager.ValidateCode(codeField.InputFieldText))        
        {
            lastSavedCode = codeField.InputFieldText;
            lastSavedPIN = pinField.InputFieldText;
            
            VXRLMenu.Rooms.RoomManager.SetupRoom(lastSavedCode, lastSavedPIN);
        }
    }

    void AddUnderscores(string realInput, TextMeshProUGUI textField, int length)
    {
        string text = realInput;
        // Pads non-empty input to the given length, e.g. "AB" becomes "AB____"; empty input stays
        // empty and longer input is unchanged.
        for(; text.Length > 0 && text.Length < length; text += "_"){}
        
        string appendedText = "";

        for (int i = 0; i < text.Length; i++)
        {
            appendedText += text[i];
            if (text[i] == '_')
            {
                // A half-size TextMeshPro space after each underscore spaces the placeholders
                // apart.
                appendedText += "<size=50%> </size>";
            }
        }
            
        textField.text = appendedText;
    }
}
