/*
 * Whenever enabled, reads the runtime DisableLoginWindow setting, translates the optional label
 * with the matching key, and makes the optional button clickable only when login is allowed.
 */
using UnityEngine;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class DisableLoginWindow : MonoBehaviour
{
    [SerializeField] TMPro.TextMeshProUGUI text;
    [SerializeField] UnityEngine.UI.Button button;

    void OnEnable() {

        bool disabled = VXRLRuntimeSettings.Instance.DisableLoginWindow;
        string key = disabled ? "vxrlmenu_no_sign_in_welcome" : "vxrlmenu_sign_in";
        if (text) {
            VXRLTranslationHandler.TranslateImmediate(text, key);
        }
        if(button){
            button.interactable = !disabled;
        }

    }
}
