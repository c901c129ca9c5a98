// Stands in for the VR Keyboard asset's KeyboardManager: the text typed so far (Input, shown in inputText) and the field it types into.
using UnityEngine;
using UnityEngine.UI;

namespace VRKeyboard.Utils
{
    public class KeyboardManager : MonoBehaviour
    {
        public Text inputText;
        private InputField target;

        public string Input
        {
            get { return inputText ? inputText.text : ""; }
            set
            {
                if (inputText) inputText.text = value;
                if (target) target.text = value;
            }
        }

        public void StartTyping(InputField inputField)
        {
            target = inputField;
            Input = inputField ? inputField.text : "";
        }
    }
}
