/*
 * Shows the remote setting "vxrl.ai.message" in the label once settings arrive; an empty value
 * keeps the current text.
 */
using TMPro;
using UnityEngine;

public class AIMessageAboveHead : VXRLCallbacks {
    [SerializeField]
    private TextMeshProUGUI text;

    public override void OnRemoteSettingsReceived() {
        var message = NexusRemoteSettings.GetSetting<string>("vxrl.ai.message");
        if (string.IsNullOrEmpty(message)) return;
        text.text = message;
    }
}
