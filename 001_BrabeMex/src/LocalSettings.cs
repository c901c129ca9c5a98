/*
 * Runs the settings menu: tab switching, volume sliders, the microphone permission button, seated
 * or standing tracking, and control options. The one-line public methods are UI event targets that
 * only write VXRSettingsManager. The controls are redrawn from that state in OnUserSettingsUpdated
 * and OnLocalSettingsUpdated, not at click time. Most choices appear as a pair of buttons, where
 * the one matching the current value is disabled.
 */
using UnityEngine;
using UnityEngine.Android;
using TMPro;
using UnityEngine.UI;
using BrabeMex.Startup;

public class LocalSettings : VXRLCallbacks
{
    [Header("Main")]
    [SerializeField] private Transform tabsContent;


    [Header("Volume")]
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider playerSlider;
    [SerializeField] private Slider aiSlider;
    [SerializeField] private Slider mediaSlider;
    [SerializeField] private Slider miscSlider;


    [Header("Microphone")]
    [SerializeField] private Image allowMicImage;
    [SerializeField] private TextMeshProUGUI allowMicText;


    [Header("Tracking")]
    [SerializeField] private Image seatedImage;
    [SerializeField] private Image standingImage;
    [SerializeField] private Image seatedBorder;
    [SerializeField] private Image standingBorder;
    [SerializeField] private Button seatedButtonA;
    [SerializeField] private Button seatedButtonB;
    [SerializeField] private Button standingButtonA;
    [SerializeField] private Button standingButtonB;
    /// <summary>
    /// Covers shown or hidden from the seated state in OnUserSettingsUpdated.
    /// </summary>
    [SerializeField] private GameObject recalibrateCover;
    [SerializeField] private GameObject heightCover;
    [SerializeField] private GameObject heightInfoCover;
    [SerializeField] private TextMeshProUGUI heightInfoText;


    [Header("Controls")]
    [SerializeField] private Button primaryLeft;
    [SerializeField] private Button primaryRight;
    [SerializeField] private Button tpLeft;
    [SerializeField] private Button tpRight;
    [SerializeField] private Button turnSnap;
    [SerializeField] private Button turnSmooth;
    [SerializeField] private Button handTrackDisable;
    [SerializeField] private Button handTrackEnable;
    [SerializeField] private TextMeshProUGUI rotTypeText;
    [SerializeField] private TextMeshProUGUI walkSpeedText;
    [SerializeField] private Button walkSpeedDown;
    [SerializeField] private Button walkSpeedUp;


    /// <summary>
    /// Filled once in OnEnable and reused after that.
    /// </summary>
    private SettingsTab[] tabs;
    private Color vxrlPurple = new(0.81f, 0.76f, 1f); // lavender-tinted white


    // Paramaterized translations:

    private readonly VXRLTranslation paramDefault = new VXRLTranslation("common_default");
    /// <summary>
    /// Built once and reused on every redraw in OnUserSettingsUpdated.
    /// </summary>
    private readonly VXRLTranslation paramSnapInfo = new VXRLTranslation("vxrlmenu_settings_snap_turn_info");
    private readonly VXRLTranslation paramSnapWarning = new VXRLTranslation("vxrlmenu_settings_snap_turn_warning");
    private readonly VXRLTranslation paramHeightSeated = new VXRLTranslation("vxrlmenu_settings_tracking_height_desc_seated");
    private readonly VXRLTranslation paramHeightStanding = new VXRLTranslation("vxrlmenu_settings_tracking_height_desc_standing");



    private void OnEnable()
    {
        // Searches only while the array is missing or empty, so an empty result is retried on the
        // next enable.
        if(tabs == null || tabs.Length == 0)
        {
            tabs = tabsContent.GetComponentsInChildren<SettingsTab>();
        }

        if (null != tabs && 0 != tabs.Length)
        {
            // Each enable reopens the first tab found.
            SelectTab(tabs[0]);
        }
    }

    public void SaveSettings()
    {
        VXRSettingsManager.Instance.SaveSettings();
    }

    public void SelectTab(SettingsTab selectedTab)
    {
        foreach (SettingsTab tab in tabs)
        {
            // Only the matching tab is selected; a tab passed in from outside the array leaves
            // every tab deselected.
            tab.SelectOrDeselect(tab == selectedTab);
        }
    }

    public void SetSeatedMode(bool seated) => VXRSettingsManager.Instance.SeatedSetting = seated;
    public void SetMasterVolume(float value) => VXRSettingsManager.Instance.MasterVolume = value;
    public void SetMusicVolume(float value) => VXRSettingsManager.Instance.MusicVolume = value;
    public void SetUserVolume(float value) => VXRSettingsManager.Instance.UserVolume = value;
    public void SetAIVolume(float value) => VXRSettingsManager.Instance.AIVolume = value;
    public void SetMediaVolume(float value) => VXRSettingsManager.Instance.MediaVolume = value;
    public void SetMiscVolume(float value) => VXRSettingsManager.Instance.MiscVolume = value;
    public void SetPrimaryHandToRight(bool right)
    {
        VXRSettingsManager.Instance.PrimaryHandRight = right;
        // The teleport button follows the primary hand; a later SetTeleportButtonToRight call can
        // move it to the other side.
        SetTeleportButtonToRight(right);
    }
    public void SetTeleportButtonToRight(bool right) => VXRSettingsManager.Instance.TeleportButtonRight = right;
    public void SetRotationTypeToSnap(bool snap) => VXRSettingsManager.Instance.IsSnapTurn = snap;
    public void SetHandTracking(bool enabled) => VXRSettingsManager.Instance.HandTrackingEnabled = enabled;
    /// <summary>
    /// No clamp here; OnUserSettingsUpdated disables the step buttons at -5 and 5.
    /// </summary>
    public void AddToWalkSpeed(int amt) => VXRSettingsManager.Instance.WalkSpeed += amt;
    public void ToggleOneHandedMode() => VXRSettingsManager.Instance.OneHandedMode = !VXRSettingsManager.Instance.OneHandedMode;

    public void ClickAllowMicButton()
    {
        // Passes true so the prompt is attempted even if the user was already asked.
        AllowMicRequest(true);
    }

    public static void AllowMicRequest(bool doItAnyway = false)
    {
        // Skips when the account records an earlier prompt, unless doItAnyway is set; with no
        // account instance it never skips here.
        if (!doItAnyway && VXRAccount.Instance && VXRAccount.Instance.WasAskedAboutMic)
            return;

        // Uses Unity's Android Permission API and prompts only while RECORD_AUDIO is not yet
        // granted.
        if (!Permission.HasUserAuthorizedPermission("android.permission.RECORD_AUDIO"))
        {

            // With an account, MicCallback is passed as the callback for the result; without one,
            // the prompt runs with no callback.
            if (VXRAccount.Instance)
                Permission.RequestUserPermission("android.permission.RECORD_AUDIO", VXRAccount.Instance.MicCallback);
            else
                Permission.RequestUserPermission("android.permission.RECORD_AUDIO");
        }
    }

    public override void OnUserSettingsUpdated()
    {
        base.OnUserSettingsUpdated();
        // The seated flag is read from LocalPlayerManager rather than SeatedSetting, so a forced
        // mode is drawn as it really is.
        bool isSeated = LocalPlayerManager.GetInstance.IsInSeatedMode;
        bool isForced = LocalPlayerManager.GetInstance.IsForcedSeatedOrStanding;

        seatedImage.color = isSeated ? vxrlPurple : Color.white;
        standingImage.color = isSeated ? Color.white : vxrlPurple;

        seatedBorder.enabled = isSeated;
        standingBorder.enabled = !isSeated;
        VXRLTranslationHandler.TranslateImmediate(heightInfoText, isSeated ? paramHeightSeated : paramHeightStanding);

        // The recalibrate cover is shown only in seated mode.
        recalibrateCover.SetActive(isSeated);
        
        // A forced seated or standing mode locks all four tracking buttons.
        seatedButtonA.interactable = !isForced;
        seatedButtonB.interactable = !isForced;
        standingButtonA.interactable = !isForced;
        standingButtonB.interactable = !isForced;

        // Controls
        primaryRight.interactable = !VXRSettingsManager.Instance.PrimaryHandRight;
        primaryLeft.interactable = VXRSettingsManager.Instance.PrimaryHandRight;

        tpRight.interactable = !VXRSettingsManager.Instance.TeleportButtonRight;
        tpLeft.interactable = VXRSettingsManager.Instance.TeleportButtonRight;

        turnSnap.interactable = !VXRSettingsManager.Instance.IsSnapTurn;
        turnSmooth.interactable = VXRSettingsManager.Instance.IsSnapTurn;

        // Smooth turning shows the snap info and the warning on two lines; snap turning shows the
        // info alone.
        if (VXRSettingsManager.Instance.IsSnapTurn)
            VXRLTranslationHandler.TranslateImmediate(rotTypeText, paramSnapInfo);
        else
            VXRLTranslationHandler.TranslateFormattedImmediate(rotTypeText, "{0}\n{1}", paramSnapInfo, paramSnapWarning);

        handTrackEnable.interactable = !VXRSettingsManager.Instance.HandTrackingEnabled;
        handTrackDisable.interactable = VXRSettingsManager.Instance.HandTrackingEnabled;

        // Steps are limited to -5 through 5; at 5 only the down button works.
        walkSpeedDown.interactable = VXRSettingsManager.Instance.WalkSpeed > -5;
        walkSpeedUp.interactable = VXRSettingsManager.Instance.WalkSpeed < 5;

        // The suffix is empty at 0, " +3" at 3 and " -2" at -2.
        VXRLTranslationHandler.ParamStackImmediate(walkSpeedText, paramDefault,
            VXRSettingsManager.Instance.WalkSpeed == 0 ? "" :
                $" {(VXRSettingsManager.Instance.WalkSpeed > 0 ? "+" : "")}{VXRSettingsManager.Instance.WalkSpeed}");

    }

    public override void OnLocalSettingsUpdated()
    {
        base.OnLocalSettingsUpdated();
        
        // SetValueWithoutNotify keeps the sync from firing onValueChanged, which would call the
        // volume setters back.
        masterSlider.SetValueWithoutNotify(VXRSettingsManager.Instance.MasterVolume);
        musicSlider.SetValueWithoutNotify(VXRSettingsManager.Instance.MusicVolume);
        playerSlider.SetValueWithoutNotify(VXRSettingsManager.Instance.UserVolume);
        aiSlider.SetValueWithoutNotify(VXRSettingsManager.Instance.AIVolume);
        mediaSlider.SetValueWithoutNotify(VXRSettingsManager.Instance.MediaVolume);
        miscSlider.SetValueWithoutNotify(VXRSettingsManager.Instance.MiscVolume);

        // The mic controls are left unchanged when no account instance exists.
        if(VXRAccount.Instance)
        {
            allowMicImage.color = VXRAccount.Instance.HasMicPermission ? vxrlPurple : Color.white;
            VXRLTranslationHandler.TranslateImmediate(allowMicText, VXRAccount.Instance.HasMicPermission ? "vxrlmenu_settings_mic_allowed" : "vxrlmenu_settings_mic_not_allowed");
        }
    }
}
