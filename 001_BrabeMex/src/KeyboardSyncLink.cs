/*
 * Links a VR keyboard to a StringSync so that typed text is shared over Photon. On the owning
 * client, LateUpdate notices changes to the keyboard text, raises StringChanged and sends the text
 * through the syncer. On other clients, it copies the synced string into the keyboard whenever the
 * two differ.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VRKeyboard.Utils;

[RequireComponent(typeof(KeyboardManager))]
public class KeyboardSyncLink : MonoBehaviour
{
    [SerializeField]
    private StringSync StringSyncer;

    private string CurrentString;

    private KeyboardManager Keyboard => GetComponent<KeyboardManager>();

    private Text TempText;

    public UnityEvent StringChanged;

    private void Start()
    {
        TempText = gameObject.AddComponent<Text>();
        TempText.text = "";
    }

    /// <summary>
    /// Pulls the synced string into the keyboard on demand, whether or not this client owns the
    /// view.
    /// </summary>
    public void UpdateString()
    {
        Keyboard.Input = StringSyncer.CurrentString;
    }

    private void LateUpdate()
    {
        if (CurrentString != Keyboard.inputText.text && StringSyncer.photonView.IsMine)
        {
            CurrentString = Keyboard.inputText.text;
            StringChanged.Invoke();

            if (!StringSyncer)
            {
                Debug.LogError("NO SYNCER FOUND");
                return;
            }
            StringSyncer.UpdateString(CurrentString);
        }

        if (!StringSyncer.photonView.IsMine && CurrentString != StringSyncer.CurrentString)
        {
            CurrentString = StringSyncer.CurrentString;
            Keyboard.Input = StringSyncer.CurrentString;
            Debug.Log("PASS STRING: " + CurrentString);
        }
    }
}
