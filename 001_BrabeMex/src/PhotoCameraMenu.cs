/*
 * Mirrors a photo camera's timer duration and roll and pitch locks in a tool menu, keeping them on
 * translated labels and forwarding changes to the connected PhotoCamera. ConnectTool pushes the
 * stored settings to a newly connected camera and shows its default texture; while disconnected,
 * the handlers update only stored values and labels.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex;
using VXRLToolSpawned = SELSABEXToolSpawned;

public class PhotoCameraMenu : VXRLToolMenu
{
    [SerializeField, Space]
    private RawImage display;
    [SerializeField]
    private Button startTimerButton;
    [SerializeField]
    private TextMeshProUGUI _rollLockText;
    [SerializeField]
    private TextMeshProUGUI _pitchLockText;
    [SerializeField]
    private TextMeshProUGUI _timerSetText;
    private PhotoCamera ConnectedCamera;
    private bool IsConnected;

    [ReadOnly]
    public float storedTimerDuration = 5;
    [ReadOnly]
    public bool storedRollLock;
    [ReadOnly]
    public bool storedPitchLock;

    private void Awake()
    {
        // Inverting before calling the toggle leaves the serialized value unchanged while
        // refreshing its label, and IsConnected is still false here, so no camera is touched.
        // Example: false becomes true, then the toggle sets it back to false.
        storedRollLock = !storedRollLock;
        ToggleRollLock();
        
        storedPitchLock = !storedPitchLock;
        TogglePitchLock();
        
        OnSetTimerDuration(storedTimerDuration);
    }

    public override void ConnectTool(VXRLToolSpawned spawnedTool)
    {
        base.ConnectTool(spawnedTool);

        // Unity's null check on spawnedTool runs first; IsConnected is true only when the spawned
        // tool also carries a PhotoCamera component.
        IsConnected = spawnedTool
                      && spawnedTool.TryGetComponent(out ConnectedCamera);

        startTimerButton.interactable = IsConnected;

        if (!IsConnected)
        {
            display.texture = null;
            display.color = Color.black;
            return;
        }

        // Pushes the stored timer to the camera. Each lock is toggled only where the camera's differs
        // from storedRollLock or storedPitchLock.
        ConnectedCamera.ConnectMenu(this);
        ConnectedCamera.OnSetTimerDuration(storedTimerDuration);
        if (ConnectedCamera.RollLock != storedRollLock) ConnectedCamera.ToggleRollLock();
        if (ConnectedCamera.PitchLock != storedPitchLock) ConnectedCamera.TogglePitchLock();

        // Without a texture provider, the display keeps whatever texture and color it had before
        // this call.
        if (ConnectedCamera is not IDefaultProvider<Texture> texProvider)
        {
            return;
        }

        display.color = Color.white;
        display.texture = texProvider.ProvideDefault(0);
    }

    public void OnTimerButtonPressed()
    {
        if (IsConnected)
        {
            ConnectedCamera.OnTimerButtonPressed();
        }
    }

    public void OnSetTimerDuration(float value)
    {
        storedTimerDuration = value;
        // Example: a value of 5 appends " (5s)" to the translated timer label.
        VXRLTranslationHandler.TranslateImmediate(_timerSetText, new VXRLTranslation("vxrlwatch_camera_timer").WithSuffix(string.Format(" ({0}s)", storedTimerDuration)));

        if (IsConnected)
        {
            ConnectedCamera.OnSetTimerDuration(storedTimerDuration);
        }
    }

    public void ToggleRollLock()
    {
        storedRollLock = !storedRollLock;
        VXRLTranslationHandler.TranslateFormattedImmediate(
            _rollLockText,
            "{0}\n{1}",
            new VXRLTranslation(storedRollLock ? "common_unlock" : "common_lock"),
            new VXRLTranslation("cysavo_drone_roll")
        );

        if (IsConnected)
        {
            // This flips the camera's lock rather than setting it, so it relies on ConnectTool
            // having aligned the camera with storedRollLock.
            ConnectedCamera.ToggleRollLock();
        }
    }

    public void TogglePitchLock()
    {
        storedPitchLock = !storedPitchLock;
        VXRLTranslationHandler.TranslateFormattedImmediate(
            _pitchLockText,
            "{0}\n{1}",
            new VXRLTranslation(storedPitchLock ? "common_unlock" : "common_lock"),
            new VXRLTranslation("cysavo_drone_pitch")
        );

        if (IsConnected)
        {
            ConnectedCamera.TogglePitchLock();
        }
    }
}
