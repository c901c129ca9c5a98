using UnityEngine;

namespace VRKeyboard.Utils
{
    /// <summary>
    /// The shared keyboard: its keys type into editText, the field that callers point it at.
    /// </summary>
    public class KeyboardManagerVersion2 : MonoBehaviour
    {
        public Transform keys;
        public SELSABEXInputField editText;

        void Start()
        {
            if (!keys) return;
            foreach (var key in keys.GetComponentsInChildren<Key>(true))
                key.OnKeyClicked += GenerateInput;
        }

        // As LobbyKeyboardManager: a key's button click is not typed, only its press.
        void GenerateInput(string s, bool clickedWithButton)
        {
            if (clickedWithButton || !editText) return;
            editText.text += s;
        }
    }
}
