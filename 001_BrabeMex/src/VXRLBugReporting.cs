/*
 * Drives a bug report popup with four panels: a main form, a long-description editor, an image
 * picker and a submitted/result panel, of which SetSections keeps one active at a time. Text edits
 * and dropdown changes all lead to RefreshSubmitInteractable, which enables Submit only while
 * IsFormValid passes and no submission is running. The image picker fetches the logged-in
 * account's files, lists the non-GIF images that have a URL, and stores the chosen one in
 * _selectedFile. Submit builds a multipart form with type, texts, debug data and the optional
 * image, posts it with the account token, and shows success or error.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;

public class VXRLBugReporting : MonoBehaviour
{
    // Display Bug Types for dropdown
    private static readonly (string DisplayKey, string ApiType)[] BugTypeOptions =
    {
        ("vxrlmenu_settings_bugreport_option_functionality", "functionality"),
        ("vxrlmenu_settings_bugreport_option_graphics", "graphics"),
        ("vxrlmenu_settings_bugreport_option_text", "text"),
        ("vxrlmenu_settings_bugreport_option_translation", "translation"),
        ("vxrlmenu_settings_bugreport_option_crash_room", "crash"),
        ("vxrlmenu_settings_bugreport_option_crash_app", "crash"),
        ("common_other", "other"),
    };

    [Header("Sections")]
    [SerializeField] private GameObject bugReportFade;
    [SerializeField] private GameObject mainSection;
    [SerializeField] private GameObject descSection;
    [SerializeField] private GameObject imageSection;
    [SerializeField] private GameObject submittedSection;

    [Header("Main Form")]
    [SerializeField] private NewVXRLInputField shortDescField;
    [SerializeField] private TMP_Dropdown bugTypeDropdown;
    [SerializeField] private Button longDescButton;
    [SerializeField] private TextMeshProUGUI longDescVisual;
    [SerializeField] private Button longDescClearButton;
    [SerializeField] private Button attachImageButton;
    [SerializeField] private TextMeshProUGUI imageName;
    [SerializeField] private Button imageRemoveButton;
    [SerializeField] private Button submitButton;
    [SerializeField] private Button discardButton;
    [SerializeField] private VXRLKeyboard keyboard;

    [Header("Long Description")]
    [SerializeField] private NewVXRLInputField longDescField;
    [SerializeField] private Button longDescOkButton;

    [Header("Image Picker")]
    [SerializeField] private GameObject imageScrollView;
    [SerializeField] private RectTransform imageListingContent;
    [SerializeField] private GameObject imageFileTemplate;
    [SerializeField] private GameObject loadingText;
    [SerializeField] private GameObject noResultsText;
    [SerializeField] private Button imageCancelButton;

    [Header("Submitted")]
    [SerializeField] private GameObject submittingText;
    [SerializeField] private GameObject submittedText;
    [SerializeField] private GameObject errorText;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button backButton;

    /// <summary>
    /// The image chosen in the picker; null means no attachment, and both RefreshImageRow and
    /// SubmitReportTask read it.
    /// </summary>
    private VXRUserFile _selectedFile;
    /// <summary>
    /// Stops overlapping reloads; a second ReloadImages call while one runs returns at once.
    /// </summary>
    private bool _reloadingImages;
    /// <summary>
    /// Blocks a second submission and keeps the Submit button disabled while a post is in flight.
    /// </summary>
    private bool _submitting;

    /// <summary>
    /// Builds the dropdown and wires listeners once, then sets the button states for the empty
    /// form; with no text and no bug type, Submit starts disabled.
    /// </summary>
    private void Awake()
    {
        SetupDropdown();
        WireListeners();
        RefreshAttachImageInteractable();
        RefreshSubmitInteractable();
        RefreshImageRow();
    }

    /// <summary>
    /// Detaches the translation callbacks set in SetupDropdown, which capture the dropdown and its
    /// option data, before the list is dropped.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var t in _bugTypeTranslations)
        {
            t.WithAction(null);
        }
        _bugTypeTranslations.Clear();
    }

    /// <summary> Call after the popup has been opened </summary>
    public void OnPopupOpened()
    {
        // Login is checked again because it may have changed since Awake; the form's contents are
        // not cleared here, so input left after Discard is still shown.
        RefreshAttachImageInteractable();
        ShowMainSection();
        RefreshSubmitInteractable();
        RefreshImageRow();
        if (shortDescField)
            shortDescField.SelectInputField();
    }

    //  Dropdown and listeners

    private readonly System.Collections.Generic.List<VXRLTranslation> _bugTypeTranslations = new System.Collections.Generic.List<VXRLTranslation>();

    /// <summary>
    /// Fills the dropdown with the raw translation keys first, then replaces each option's text as
    /// its translation arrives; the translations are kept in _bugTypeTranslations so a rerun or
    /// OnDestroy can detach the old callbacks.
    /// </summary>
    private void SetupDropdown()
    {
        if (!bugTypeDropdown) return;

        foreach (var t in _bugTypeTranslations)
            t.WithAction(null);
        _bugTypeTranslations.Clear();

        bugTypeDropdown.ClearOptions();

        // Option list is never reordered, so Options[i] holds BugTypeOptions[i].DisplayKey.
        var options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>(BugTypeOptions.Length);
        for (int i = 0; i < BugTypeOptions.Length; i++)
            options.Add(new TMP_Dropdown.OptionData(BugTypeOptions[i].DisplayKey));
        bugTypeDropdown.AddOptions(options);

        // Local copy for the closures; the Unity null check inside them is false once the dropdown
        // has been destroyed.
        var capturedDropdown = bugTypeDropdown;
        // Each option gets its own translation callback, so the translations can finish in any order.
        for (int i = 0; i < options.Count; i++)
        {
            var option = options[i];
            var t = new VXRLTranslation(BugTypeOptions[i].DisplayKey).WithAction((translated) =>
            {
                option.text = translated;
                // The option text changes behind the dropdown's back, so its shown value needs re-syncing by hand.
                if (capturedDropdown)
                    capturedDropdown.RefreshShownValue();
            });
            _bugTypeTranslations.Add(t);
            VXRLTranslationHandler.Translate(t);
        }

        // Asks for no selection; a value of -1 fails the range check in IsFormValid, so the user
        // has to pick a bug type before Submit enables.
        bugTypeDropdown.SetValueWithoutNotify(-1);
        bugTypeDropdown.RefreshShownValue();
    }

    private void WireListeners()
    {
        // Every text or selection change re-evaluates the Submit button, so its state follows the
        // form as it is edited.
        if (shortDescField)
            shortDescField.onValueChanged.AddListener(_ => RefreshSubmitInteractable());
        if (longDescField)
            longDescField.onValueChanged.AddListener(_ => RefreshSubmitInteractable());
        if (bugTypeDropdown)
            bugTypeDropdown.onValueChanged.AddListener(_ => RefreshSubmitInteractable());

        if (longDescButton) longDescButton.onClick.AddListener(OpenLongDesc);
        if (longDescOkButton) longDescOkButton.onClick.AddListener(CloseLongDesc);
        if (longDescClearButton) longDescClearButton.onClick.AddListener(ClearLongDesc);
        if (attachImageButton) attachImageButton.onClick.AddListener(OpenImageSection);
        if (imageCancelButton) imageCancelButton.onClick.AddListener(CancelImageSection);
        if (imageRemoveButton) imageRemoveButton.onClick.AddListener(RemoveImage);
        if (submitButton) submitButton.onClick.AddListener(Submit);
        if (discardButton) discardButton.onClick.AddListener(Discard);
        // Close on the submitted panel reuses Discard, which hides the popup rather than resetting
        // it.
        if (closeButton) closeButton.onClick.AddListener(Discard);
        if (backButton) backButton.onClick.AddListener(BackFromError);
    }

    /// <summary>
    /// The key argument is ignored; enter is forwarded to the keyboard only while the
    /// long-description panel is showing.
    /// </summary>
    public void OnKeyboardEnter(VXRLKeyboardKey key)
    {
        if (descSection && descSection.activeSelf && keyboard)
            keyboard.EnterKey();
    }

    //  Long description

    public void OpenLongDesc()
    {
        SetSections(desc: true);
        if (longDescField)
            longDescField.SelectInputField();
    }

    public void CloseLongDesc()
    {
        // Copies the typed long text into the read-only label on the main form; a missing field
        // gives an empty label, which also shows the hint.
        SetLongDescVisual(longDescField ? longDescField.InputFieldText : "");
        ShowMainSection();
        RefreshSubmitInteractable();
        if (shortDescField)
            shortDescField.SelectInputField();
    }

    /// <summary>
    /// Emptying the long text makes IsFormValid fail, so Submit becomes disabled again.
    /// </summary>
    public void ClearLongDesc()
    {
        if (longDescField)
            longDescField.ClearText();
        SetLongDescVisual("");
        RefreshSubmitInteractable();
    }

    /// <summary> Mirrors typed long description text into the readonly label on the main form. </summary>
    private void SetLongDescVisual(string text)
    {
        if (longDescVisual)
            longDescVisual.text = text ?? "";
        if (longDescVisual && longDescVisual.transform.parent)
        {
            // The placeholder is found by name as a child called Hint of the label's parent, and
            // it shows only while the text is null or empty.
            var placeholder = longDescVisual.transform.parent.Find("Hint");
            if (placeholder)
                placeholder.gameObject.SetActive(string.IsNullOrEmpty(text));
        }
    }

    //  Image picker section

    public void OpenImageSection()
    {
        // Nothing to reload without an account
        if (VXRAccount.Instance == null || !VXRAccount.Instance.IsLoggedIn)
            return;

        // The keyboard is detached because the picker has no text field; ReloadImages runs on its
        // own and is not awaited here.
        SetSections(image: true);
        if (keyboard)
            keyboard.DisconnectInputField();
        ReloadImages();
    }

    public void CancelImageSection()
    {
        ShowMainSection();
        if (shortDescField)
            shortDescField.SelectInputField();
    }

    public void RemoveImage()
    {
        // Only clears the selection; the listings in the picker stay until the next reload or
        // ResetForm.
        _selectedFile = null;
        RefreshImageRow();
    }

    //  Submit / Discard

    public void Submit()
    {
        // Guards against a second press while a post runs; the task is discarded because
        // SubmitInternal catches its own exceptions and updates the UI itself.
        if (_submitting || !IsFormValid()) return;
        _ = SubmitInternal();
    }

    public void Discard()
    {
        // Hides the fade overlay when one is assigned, otherwise this object; the form keeps its
        // contents until ResetForm is called.
        if (bugReportFade)
            bugReportFade.SetActive(false);
        else
            gameObject.SetActive(false);
    }

    public void BackFromError()
    {
        ShowMainSection();
        if (shortDescField)
            shortDescField.SelectInputField();
    }

    /// <summary>
    /// Returns the popup to a blank main form: clears text, bug type and image, removes listings,
    /// resets the result panel, then recomputes both buttons, whose state depends on the cleared
    /// fields.
    /// </summary>
    public void ResetForm()
    {
        _submitting = false;
        _selectedFile = null;
        if (shortDescField) shortDescField.ClearText();
        if (longDescField) longDescField.ClearText();
        SetLongDescVisual("");
        if (bugTypeDropdown)
        {
            bugTypeDropdown.SetValueWithoutNotify(-1);
            bugTypeDropdown.RefreshShownValue();
        }
        ClearImageListings();
        RefreshImageRow();
        SetSubmittedState(submitting: false, success: false, error: false);
        ShowMainSection();
        RefreshAttachImageInteractable();
        RefreshSubmitInteractable();
        if (keyboard)
            keyboard.DisconnectInputField();
    }

    //  Image listing

    private async void ReloadImages()
    {
        // The finally block clears the flag and the loading text even if the fetch or the listing
        // throws, so a failed reload does not lock out later ones.
        if (_reloadingImages) return;
        _reloadingImages = true;
        SetImageLoading(true);
        try
        {
            // The account's file fetch is awaited before PopulateImageList reads UserFiles.
            if (VXRAccount.Instance != null)
                await VXRAccount.Instance.FetchFilesFromNexus(false);

            await PopulateImageList();
        }
        finally
        {
            _reloadingImages = false;
            SetImageLoading(false);
        }
    }

    private async Task PopulateImageList()
    {
        // When logged out, nothing is listed and the no-results text is shown.
        if (VXRAccount.Instance == null || !VXRAccount.Instance.IsLoggedIn)
        {
            ShowImageResults(0);
            return;
        }

        ClearImageListings();
        int results = 0;
        // Files are checked one at a time, and GetURL is awaited for each, so one slow lookup
        // delays every file after it.
        foreach (var file in VXRAccount.Instance.UserFiles)
        {
            // Keeps only image MIME types other than GIF: image/png and image/jpeg pass, while
            // image/gif, application/pdf and files with no MIME type are skipped.
            if (file == null || string.IsNullOrEmpty(file.mime_type)) continue;
            if (!file.mime_type.Contains("image")) continue;
            if (file.mime_type.Contains("image/gif")) continue;

            // Skip images without a URL
            var url = await file.GetURL();
            if (string.IsNullOrEmpty(url)) continue;

            CreateImageListing(file);
            results++;
        }

        // Waits one frame after building the listings before showing the result views.
        await Awaitable.NextFrameAsync();
        ShowImageResults(results);
    }

    private void CreateImageListing(VXRUserFile file)
    {
        // The template is cloned under the content root and activated; ClearImageListings keeps
        // the template and destroys only active clones.
        if (!imageFileTemplate || !imageListingContent) return;

        var go = Instantiate(imageFileTemplate, imageListingContent);
        go.SetActive(true);

        var label = go.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label) label.text = file.name;

        var button = go.GetComponent<Button>();
        if (button)
        {
            // Clears runtime listeners before binding; the closure captures this file, so each row
            // selects its own file.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => SelectImage(file));
        }
    }

    private void SelectImage(VXRUserFile file)
    {
        // Choosing a file returns straight to the main form with the image row updated.
        _selectedFile = file;
        RefreshImageRow();
        ShowMainSection();
        if (shortDescField)
            shortDescField.SelectInputField();
    }

    private void ClearImageListings()
    {
        if (!imageListingContent) return;

        // Walks the children from last to first; the template, if it sits under the content root,
        // is only deactivated, and only active children are destroyed, so inactive ones other than
        // the template stay.
        for (int i = imageListingContent.childCount - 1; i >= 0; i--)
        {
            var child = imageListingContent.GetChild(i).gameObject;
            if (imageFileTemplate && child == imageFileTemplate)
            {
                child.SetActive(false);
                continue;
            }
            if (child.activeSelf)
                Destroy(child);
        }
    }

    private void SetImageLoading(bool on)
    {
        if (loadingText) loadingText.SetActive(on);
        // Turning loading on hides both result views; turning it off only hides the loading text
        // and leaves them as ShowImageResults set them.
        if (on)
        {
            if (imageScrollView) imageScrollView.SetActive(false);
            if (noResultsText) noResultsText.SetActive(false);
        }
    }

    private void ShowImageResults(int results)
    {
        if (loadingText) loadingText.SetActive(false);
        // Zero results shows the no-results text and hides the list; any positive count, such as
        // 3, shows the list instead.
        bool any = results > 0;
        if (noResultsText) noResultsText.SetActive(!any);
        if (imageScrollView) imageScrollView.SetActive(any);
    }

    //  Main-Form image row

    private void RefreshImageRow()
    {
        // The attach button and the name-plus-remove pair swap places: with a file chosen, the
        // name and remove button show and the attach button hides.
        bool hasImage = _selectedFile != null;
        if (attachImageButton)
            attachImageButton.gameObject.SetActive(!hasImage);
        if (imageName)
        {
            imageName.gameObject.SetActive(hasImage);
            imageName.text = hasImage ? _selectedFile.name : "";
        }
        if (imageRemoveButton)
            imageRemoveButton.gameObject.SetActive(hasImage);
    }

    private void RefreshAttachImageInteractable()
    {
        if (!attachImageButton) return;
        // Attaching needs a logged-in account, the same condition OpenImageSection checks.
        attachImageButton.interactable = VXRAccount.Instance != null && VXRAccount.Instance.IsLoggedIn;
    }

    private void RefreshSubmitInteractable()
    {
        if (!submitButton) return;
        // Stays disabled during a submission even when the form is valid.
        submitButton.interactable = IsFormValid() && !_submitting;
    }

    private bool IsFormValid()
    {
        // All three are required; whitespace-only text such as three spaces counts as empty, and
        // the dropdown index has to fall inside BugTypeOptions, so -1 fails.
        bool hasShort = shortDescField && !string.IsNullOrWhiteSpace(shortDescField.InputFieldText);
        bool hasLong = longDescField && !string.IsNullOrWhiteSpace(longDescField.InputFieldText);
        bool hasBugType = bugTypeDropdown &&
                          bugTypeDropdown.value >= 0 &&
                          bugTypeDropdown.value < BugTypeOptions.Length;
        return hasShort && hasLong && hasBugType;
    }

    private string GetSelectedApiType()
    {
        // The dropdown index maps straight into BugTypeOptions: index 5 gives crash, the same as
        // index 4, and any out-of-range index falls back to other.
        if (!bugTypeDropdown ||
            bugTypeDropdown.value < 0 ||
            bugTypeDropdown.value >= BugTypeOptions.Length)
            return "other";
        return BugTypeOptions[bugTypeDropdown.value].ApiType;
    }

    private void ShowMainSection() => SetSections(main: true);

    /// <summary>
    /// Each flag defaults to false, so naming one section shows it and hides the other three; a
    /// call with no arguments hides all four.
    /// </summary>
    private void SetSections(bool main = false, bool desc = false, bool image = false, bool submitted = false)
    {
        if (mainSection) mainSection.SetActive(main);
        if (descSection) descSection.SetActive(desc);
        if (imageSection) imageSection.SetActive(image);
        if (submittedSection) submittedSection.SetActive(submitted);
    }

    private void SetSubmittedState(bool submitting, bool success, bool error)
    {
        if (submittingText) submittingText.SetActive(submitting);
        if (submittedText) submittedText.SetActive(success);
        if (errorText) errorText.SetActive(error);
        // Close appears only on success and Back only on error; while the post is running, neither
        // button is shown.
        if (closeButton) closeButton.gameObject.SetActive(success);
        if (backButton) backButton.gameObject.SetActive(error);
    }

    private async Task SubmitInternal()
    {
        // The flag is set and the button refreshed before the first await, so a second Submit in
        // the same frame is rejected.
        _submitting = true;
        RefreshSubmitInteractable();
        SetSections(submitted: true);
        SetSubmittedState(submitting: true, success: false, error: false);
        if (keyboard)
            keyboard.DisconnectInputField();

        bool ok;
        try
        {
            ok = await SubmitReportTask();
        }
        catch (System.Exception e)
        {
            // Any exception from building or sending the report is turned into a failure, which
            // shows the error panel.
            Debug.LogError($"Error submitting bug report: {e}");
            ok = false;
        }

        // Cleared on both paths so the form can be sent again, for example after Back from an
        // error.
        _submitting = false;
        SetSubmittedState(submitting: false, success: ok, error: !ok);
        RefreshSubmitInteractable();
    }

    private async Task<bool> SubmitReportTask()
    {
        const string product = "brabemex";
        string type = GetSelectedApiType();
        string title = shortDescField ? shortDescField.InputFieldText : "";
        string description = longDescField ? longDescField.InputFieldText : "";
        // steps repeats the long description; the form has no separate field for it.
        string steps = description;
        string data = MenuDebugLogHandler.BuildDebugDataJson();

        var form = new WWWForm();
        form.AddField("product", product);
        form.AddField("type", type);
        form.AddField("title", title);
        form.AddField("description", description);
        form.AddField("steps", steps);
        form.AddField("data", data);

        // The image is attached only when its bytes are non-empty; a missing name becomes
        // attachment and a missing MIME type becomes image/png.
        if (_selectedFile != null)
        {
            var bytes = await _selectedFile.GetFile();
            if (bytes != null && bytes.Length > 0)
            {
                var fileName = string.IsNullOrEmpty(_selectedFile.name) ? "attachment" : _selectedFile.name;
                var mime = string.IsNullOrEmpty(_selectedFile.mime_type) ? "image/png" : _selectedFile.mime_type;
                form.AddBinaryData("attachments", bytes, fileName, mime);
            }
        }

        // Posts to the report path under the base API URL; the bearer header is added only when
        // the account has a non-empty token, so reports without one go unauthenticated.
        var url = NorveVikLinks.NexusApiUrl + "/debug/report";
        using var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
        if (VXRAccount.Instance != null && !string.IsNullOrEmpty(VXRAccount.Instance.apiKey.token))
            request.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
        // Polls once per frame until the request finishes, yielding to the main loop in between.
        var op = request.SendWebRequest();
        while (!op.isDone)
            await Awaitable.NextFrameAsync();

        if (request.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Error submitting bug report: {request.error}");
            return false;
        }
        // Only log remote access if successful, otherwise reporting loop occurs
        VXRLDebugLogger.Logger?.NexusLog("Submitted bug report", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, UnityEngine.LogType.Log, null, false, false);
        return true;
    }
}
