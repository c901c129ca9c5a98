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

        void GenerateInput(string s, bool clickedWithButton)
        {
            if (!editText) return;
            editText.text += s;
        }
    }
}
