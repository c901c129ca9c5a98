/*
 * Shows the details of one catalog lesson in a panel. SetLessonId clears the fields and starts a
 * coroutine that fetches the lesson's info as JSON. The coroutine then fills in the title,
 * description, creator, type label and icon, relative dates and rating, and finally loads the
 * creator picture and thumbnail. The fetched info carries no rating: rating values come from
 * SetCatalogRating and are read only after the request finishes. The back and play buttons hand
 * off to CatalogManager.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;

public class ExperienceDescriptionPage : MonoBehaviour {
    [Header("Info")]
    public RTLTextMeshPro titleText;
    public RTLTextMeshPro descriptionText;
    public RTLTextMeshPro ratingText;
    public RawImage creatorProfilePicture;
    public RawImage thumbnailImage;
    public RTLTextMeshPro creatorNameText;
    public RTLTextMeshPro createdOnText;
    public RTLTextMeshPro updatedOnText;

    [Header("Experience Type")]
    public RTLTextMeshPro experienceTypeText;
    public Image experienceTypeIcon;
    [SerializeField] private Sprite lessonIcon;
    [SerializeField] private Sprite scenarioIcon;

    [Header("State")]
    public GameObject loadingSpinner;
    public GameObject notFoundText;

    [Header("Subscription")]

    [Header("Actions")]
    public Button backButton;
    public Button playButton;

    const string apiBaseUrl = "https://api.catalog.example/api/v1/";
    /// <summary>
    /// Handle of the running load, so a new SetLessonId can stop it before starting another; it is
    /// set back to null when a load runs to its end.
    /// </summary>
    private Coroutine currentLoadCoroutine;
    /// <summary>
    /// Set from the "creator" field of the loaded info and read by OpenUserDescription.
    /// </summary>
    private string creatorId;
    private string currentLessonId;
    private string currentExperienceType;
    private bool currentExperienceIsPrivate;
    /// <summary>
    /// Nullable so that "no rating given" differs from zero; SetLessonId resets both values to
    /// null.
    /// </summary>
    private float? catalogRating;
    private int? catalogRatingCount;

    /// <summary>
    /// Shown when either rating value is missing or is not above zero.
    /// </summary>
    private const string NoRatingDisplayText = "--(-)";

    /// <summary>
    /// These expose the type and privacy from the latest load; they are null and false until the
    /// info response has been parsed.
    /// </summary>
    public string CurrentLessonId => currentLessonId;
    public string CurrentExperienceType => currentExperienceType;
    public bool CurrentExperienceIsPrivate => currentExperienceIsPrivate;

    /// <summary>
    /// Wires the buttons once; either button may be left unassigned.
    /// </summary>
    void Awake() {
        if (backButton != null) {
            backButton.onClick.AddListener(Close);
        }

        if (playButton != null) {
            playButton.onClick.AddListener(Play);
        }
    }

    /// <summary>
    /// Call this after SetLessonId, not before, because SetLessonId clears both values. The
    /// coroutine reads them only after its request completes, so calling this in the same frame as
    /// SetLessonId is enough. Example: rating 4 with count 12 shows "4.0 (12)".
    /// </summary>
    public void SetCatalogRating(float rating, int ratingCount) {
        catalogRating = rating;
        catalogRatingCount = ratingCount;
    }

    public void Close() {
        if (CatalogManager.Instance != null) {
            CatalogManager.Instance.CloseEntryDescriptionPage();
        }
    }

    /// <summary>
    /// Stops any running load and detaches the textures from both images.
    /// </summary>
    void OnDestroy() {
        StopAllCoroutines();
        if (creatorProfilePicture != null && creatorProfilePicture.texture != null) {
            creatorProfilePicture.texture = null;
        }
        if (thumbnailImage != null && thumbnailImage.texture != null) {
            thumbnailImage.texture = null;
        }
    }

    /// <summary>
    /// Does nothing until a loaded info has supplied a creator id.
    /// </summary>
    public void OpenUserDescription() {
        if (string.IsNullOrEmpty(creatorId) || CatalogManager.Instance == null)
            return;

        CatalogManager.Instance.OpenUserDescriptionPage(creatorId);
    }

    /// <summary>
    /// Entry point for showing a lesson. It stops a load that is still in flight so two loads
    /// cannot write into the same fields, clears the rating and type state, then starts a fresh
    /// load. StartCoroutine runs LoadLessonInfo synchronously up to its first yield, so the UI is
    /// cleared and the spinner is shown before this returns.
    /// </summary>
    public void SetLessonId(string lessonId) {
        if (currentLoadCoroutine != null) {
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;
        }

        catalogRating = null;
        catalogRatingCount = null;
        currentExperienceType = null;
        currentExperienceIsPrivate = false;
        currentLessonId = lessonId;
        currentLoadCoroutine = StartCoroutine(LoadLessonInfo(lessonId));
    }

    /// <summary>
    /// Runs in stages: reset the UI, validate the id, dispatch the GET, wait for it, parse the
    /// JSON, fill the text fields, then load the two images one after another. Every exit path
    /// hides the spinner. The not-found text is shown for a blank id, a 404 or a non-object
    /// response, but not for other errors.
    /// </summary>
    private IEnumerator LoadLessonInfo(string lessonId) {
        if (loadingSpinner != null) {
            loadingSpinner.SetActive(true);
        }
        if (notFoundText != null) {
            notFoundText.SetActive(false);
        }

        ClearUI();

        // A blank or whitespace id skips the request entirely and shows the not-found state.
        if (string.IsNullOrWhiteSpace(lessonId)) {
            if (notFoundText != null) {
                notFoundText.SetActive(true);
            }
            if (loadingSpinner != null) {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        // Example: id "abc" gives the base URL followed by "lessons/abc/info".
        string url = $"{apiBaseUrl}lessons/{lessonId}/info";
        Task<object> responseTask = null;
        // The account token is set before dispatch, since the request call itself takes only the
        // method and the URL.
        AIPlayer.RestUtility.SetNexusToken(VXRAccount.Instance.apiKey.token);
        // Only synchronous failures to start the request land here; failures of the request itself
        // surface later through Result.
        try {
            responseTask = AIPlayer.RestUtility.DispatchRequest(
                "GET",
                url
            );
        } catch (Exception ex) {
            Debug.LogError($"[EntryDescriptionPage] Failed to dispatch request: {ex.Message}");
            if (loadingSpinner != null) {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        // Polls once per frame until the task finishes, which keeps the main thread free while the
        // request runs.
        yield return new WaitUntil(() => responseTask.IsCompleted);

        object responseResult = null;
        try {
            // Result rethrows any failure of the task, so request errors are handled in the catch
            // below.
            responseResult = responseTask.Result;
        } catch (Exception ex) {
            // A "404" anywhere in the error message is treated as a missing lesson and shows the
            // not-found state; any other error is only logged.
            if (ex.Message != null && ex.Message.Contains("404")) {
                if (notFoundText != null) {
                    notFoundText.SetActive(true);
                }
                if (loadingSpinner != null) {
                    loadingSpinner.SetActive(false);
                }
                yield break;
            }

            Debug.LogError($"[EntryDescriptionPage] Request error: {ex.Message}");
            if (loadingSpinner != null) {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        // Only a JSON object is accepted; an array, a string or a null result is treated as not
        // found.
        var info = responseResult as JObject;
        if (info == null) {
            Debug.LogWarning("[EntryDescriptionPage] Unexpected response format.");
            if (notFoundText != null) {
                notFoundText.SetActive(true);
            }
            if (loadingSpinner != null) {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }
      
        // Missing keys give null through the ?. operator, and each text below then falls back to
        // an empty string.
        creatorId = info["creator"]?.ToString();

        var title = info["title"]?.ToString();
        if (titleText != null) {
            titleText.text = title ?? string.Empty;
        }

        var description = info["description"]?.ToString();
        if (descriptionText != null) {
            descriptionText.text = description ?? string.Empty;
        }

        var creatorName = info["creator_name"]?.ToString();
        if (creatorNameText != null) {
            creatorNameText.text = creatorName ?? string.Empty;
        }

        var experienceType = info["type"]?.ToString();
        currentExperienceType = experienceType;
        // Privacy is computed from the whole object, so either a visibility string or a boolean
        // public flag can decide it.
        currentExperienceIsPrivate = IsPrivateVisibility(info);
        if (experienceTypeText != null) {
            experienceTypeText.text = FormatExperienceType(experienceType);
        }
        SetExperienceTypeIcon(experienceType);

        // Both timestamps go through FormatHybrid, so a missing or unparsable value shows as empty
        // text.
        var createdIso = info["created"]?.ToString();
        var modifiedIso = info["modified"]?.ToString();
        if (createdOnText != null) {
            createdOnText.text = FormatHybrid(createdIso);
        }
        if (updatedOnText != null) {
            updatedOnText.text = FormatHybrid(modifiedIso);
        }

        if (ratingText != null) {
            // Both a positive rating and a positive count are required; a rating with zero votes
            // shows the placeholder.
            if (catalogRating.HasValue && catalogRating.Value > 0f &&
                catalogRatingCount.HasValue && catalogRatingCount.Value > 0) {
                ratingText.text = $"{catalogRating.Value:0.0} ({catalogRatingCount.Value})";
            }
            else {
                ratingText.text = NoRatingDisplayText;
            }
        }

        // The two images load one after another, not in parallel, and the spinner stays visible
        // until both are done.
        var creatorImage = info["creator_pfp"]?.ToString();
        if (!string.IsNullOrEmpty(creatorImage) && creatorProfilePicture != null) {
            bool done = false;
            // The callback may pass a null texture; the image then stays hidden.
            yield return CatalogImageManager.LoadTexture(creatorImage, (tex) => {
                creatorProfilePicture.texture = tex;
                creatorProfilePicture.enabled = tex != null;
                done = true;
                return;
            });
            if (!done) yield return null;
        }

        var lessonImage = info["image"]?.ToString();
        if (!string.IsNullOrEmpty(lessonImage) && thumbnailImage != null) {
            bool done = false;
            yield return CatalogImageManager.LoadTexture(lessonImage, (tex) => {
                thumbnailImage.texture = tex;
                thumbnailImage.enabled = tex != null;
                done = true;
                return;
            });
            if (!done) yield return null;
        }

        if (loadingSpinner != null) {
            loadingSpinner.SetActive(false);
        }
        // Cleared only on a full run, so a later SetLessonId sees that nothing is running.
        currentLoadCoroutine = null;
    }

    /// <summary>
    /// Blanks all text and hides both images, so nothing from the previous lesson shows while the
    /// new one loads.
    /// </summary>
    private void ClearUI() {
        if (titleText != null) {
            titleText.text = string.Empty;
        }
        if (descriptionText != null) {
            descriptionText.text = string.Empty;
        }
        if (creatorNameText != null) {
            creatorNameText.text = string.Empty;
        }
        if (createdOnText != null) {
            createdOnText.text = string.Empty;
        }
        if (updatedOnText != null) {
            updatedOnText.text = string.Empty;
        }
        if (ratingText != null) {
            ratingText.text = string.Empty;
        }
        if (creatorProfilePicture != null) {
            creatorProfilePicture.texture = null;
            creatorProfilePicture.enabled = false;
        }
        if (thumbnailImage != null) {
            thumbnailImage.texture = null;
            thumbnailImage.enabled = false;
        }
        currentExperienceType = null;
        currentExperienceIsPrivate = false;
    }

    /// <summary>
    /// A non-blank "visibility" string decides on its own: "private" in any letter case means
    /// private, and any other value means not. Only when it is absent is the "public" field
    /// checked, and only a real JSON boolean false counts. A string "false" or a missing field
    /// counts as not private.
    /// </summary>
    private static bool IsPrivateVisibility(JObject info) {
        if (info == null) {
            return false;
        }

        var visibility = info["visibility"]?.ToString();
        if (!string.IsNullOrWhiteSpace(visibility)) {
            return string.Equals(visibility, "private", StringComparison.OrdinalIgnoreCase);
        }

        var publicToken = info["public"];
        return publicToken != null && publicToken.Type == JTokenType.Boolean && publicToken.Value<bool>() == false;
    }

    public void Play() {
        if (CatalogManager.Instance != null) {
            CatalogManager.Instance.PlayExperience();
        }
    }

    private void RebuildDescriptionLayout() {
        if (descriptionText == null) {
            return;
        }

        Canvas.ForceUpdateCanvases();
        var descriptionRect = descriptionText.transform.parent as RectTransform;
        if (descriptionRect != null) {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(descriptionRect);
        }
    }

    private static string MapExperienceTypeForLibrary(string experienceType) {
        if (string.IsNullOrEmpty(experienceType)) {
            return "lesson";
        }

        var normalized = experienceType.ToLowerInvariant();
        switch (normalized) {
            case "scenario":
            case "conversation":
                return "conversation";
            default:
                return "lesson";
        }
    }

    /// <summary>
    /// "lesson" gets lessonIcon, while "scenario" and "conversation" share scenarioIcon. Anything
    /// else, or an unassigned sprite, hides the icon rather than leaving the previous one visible.
    /// </summary>
    private void SetExperienceTypeIcon(string experienceType) {
        if (experienceTypeIcon == null) {
            return;
        }

        Sprite selectedIcon = null;

        if (!string.IsNullOrEmpty(experienceType)) {
            switch (experienceType.ToLowerInvariant()) {
                case "lesson":
                    selectedIcon = lessonIcon;
                    break;
                case "scenario":
                case "conversation":
                    selectedIcon = scenarioIcon;
                    break;
                default:
                    selectedIcon = null;
                    break;
            }
        }

        if (selectedIcon != null) {
            experienceTypeIcon.sprite = selectedIcon;
            experienceTypeIcon.enabled = true;
        }
        else {
            experienceTypeIcon.enabled = false;
        }
    }

    /// <summary>
    /// "conversation" is shown as "Scenario", matching the icon it shares. Otherwise underscores
    /// become spaces and words are title-cased in the current culture, e.g. "guided_tour" becomes
    /// "Guided Tour"; ToTitleCase leaves all-uppercase words such as "VR" unchanged.
    /// </summary>
    private static string FormatExperienceType(string experienceType) {
        if (string.IsNullOrEmpty(experienceType)) {
            return string.Empty;
        }

        if (string.Equals(experienceType, "conversation", StringComparison.OrdinalIgnoreCase)) {
            return "Scenario";
        }

        // Convert snake_case to spaces and capitalize each word
        var formatted = experienceType.Replace('_', ' ');
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(formatted);
    }

    /// <summary>
    /// The input is parsed with the invariant culture; a timestamp without an offset is taken as
    /// UTC and then shown in local time. Under a minute gives "just now". Under an hour gives
    /// rounded minutes, e.g. 100 seconds gives "2 minutes ago". Earlier the same local day gives
    /// rounded hours, e.g. 3 h 20 min gives "3 hours ago". The previous local day gives "yesterday
    /// at" plus the short time, and older dates use the long date pattern.
    /// </summary>
    private static string FormatHybrid(string iso) {
        if (string.IsNullOrWhiteSpace(iso)) {
            return string.Empty;
        }

        DateTimeOffset parsed;
        if (!DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsed)) {
            return string.Empty;
        }

        var local = parsed.ToLocalTime();
        var now = DateTimeOffset.Now;
        var today = now.Date;
        var targetDate = local.Date;
        var delta = now - local;

        // A negative delta from a future timestamp also lands here.
        if (delta.TotalSeconds < 60) {
            return "just now";
        }
        // This check runs before the day checks, so 30 minutes ago still reads as minutes even
        // across midnight.
        if (delta.TotalMinutes < 60) {
            return $"{Mathf.Max(1, Mathf.RoundToInt((float)delta.TotalMinutes))} minutes ago";
        }
        if (today == targetDate) {
            return $"{Mathf.Max(1, Mathf.RoundToInt((float)delta.TotalHours))} hours ago";
        }
        if (today.AddDays(-1) == targetDate) {
            return "yesterday at " + local.ToString("t", CultureInfo.CurrentCulture);
        }

        return local.ToString("D", CultureInfo.CurrentCulture);
    }
}
