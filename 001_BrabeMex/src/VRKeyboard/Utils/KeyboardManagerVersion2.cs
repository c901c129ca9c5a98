namespace VRKeyboard.Utils
{
    /// <summary>
    /// The project's second keyboard manager beside the VR Keyboard asset's: the shared keyboard
    /// types into editText, the field that KeyboardFieldSwitch (or the charting computer) points it at.
    /// </summary>
    public class KeyboardManagerVersion2 : UnityEngine.MonoBehaviour
    {
        public SELSABEXInputField editText;
    }
}
