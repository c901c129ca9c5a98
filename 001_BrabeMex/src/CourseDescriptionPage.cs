/*
 * Shows one course's details in a UI panel. SetCourseId stops any load in progress and starts the
 * LoadCourseDetails coroutine. That coroutine clears the panel, fetches the creator picture, then
 * requests the course as JSON and fills the title, description, thumbnail and one prefab instance
 * per lesson. Each network call is awaited by polling its Task once per frame with WaitUntil, so
 * all UI writes happen inside the coroutine between frames. Every return path of the coroutine
 * hides the spinner, while creatorId is kept for OpenUserDescription and for each lesson entry's
 * data.
 */
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using System.Collections;
using System.Threading.Tasks;
using System;
using AIPlayer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;

public class CourseDescriptionPage : MonoBehaviour
{
    [Header("Header")]
    public RTLTextMeshPro titleText;
    public RTLTextMeshPro descriptionText;
#pragma warning disable CS0414
    public GameObject descriptionScrollView;
#pragma warning restore CS0414
    public RTLTextMeshPro creatorNameText;
    public RawImage thumbnailImage;
    public RawImage creatorProfilePicture;

    [Header("Content")]
    public RectTransform content;
    public GameObject experienceEntryPrefab;  // Minimal entry prefab

#pragma warning disable CS0414
    public GameObject loadingSpinner;
#pragma warning restore CS0414
    public GameObject noResultsText;

    private const string apiBaseUrl = "https://api.courses.example/api/v1/";

    /// <summary>
    /// Handle of the running load, kept so a new SetCourseId call can stop it before starting
    /// another; it is set back to null only when a load reaches its normal end.
    /// </summary>
    private Coroutine currentLoadCoroutine;
    private string currentCourseId;
    /// <summary>
    /// Set by SetCourseId before the load starts, so OpenUserDescription already works while the
    /// course is still loading.
    /// </summary>
    private string creatorId;

    /// <summary>
    /// Does nothing when no CatalogManager instance exists.
    /// </summary>
    public void Close()
    {
        if (CatalogManager.Instance != null)
        {
            CatalogManager.Instance.CloseCourseDescriptionPage();
        }
    }

    public void OpenUserDescription()
    {
        if (!string.IsNullOrEmpty(creatorId) && CatalogManager.Instance != null)
        {
            CatalogManager.Instance.OpenUserDescriptionPage(creatorId);
        }
    }

    /// <summary>
    /// Stopping the previous coroutine first keeps two loads from writing into the same texts and
    /// content children; StartCoroutine runs the new load up to its first yield right away, so the
    /// spinner and cleared fields appear immediately.
    /// </summary>
    public void SetCourseId(string courseId, string creatorName, string creatorIdParam, string creatorPfpUrl)
    {
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;
        }

        currentCourseId = courseId;
        creatorId = creatorIdParam;
        currentLoadCoroutine = StartCoroutine(LoadCourseDetails(courseId, creatorName, creatorPfpUrl));
    }

    /// <summary>
    /// The creator picture is fetched before the courseId check, so it still shows when the id is
    /// blank; that case then shows the no-results object and stops.
    /// </summary>
    private IEnumerator LoadCourseDetails(string courseId, string creatorName, string creatorPfpUrl)
    {
        if (loadingSpinner != null)
        {
            loadingSpinner.SetActive(true);
        }

        if (noResultsText != null)
        {
            noResultsText.SetActive(false);
        }

        // Clear texts, images and children
        ClearUI();

        // Update creator name
        if (creatorNameText != null)
        {
            creatorNameText.text = creatorName ?? string.Empty;
        }

        // Handle creator's PFP
        if (!string.IsNullOrEmpty(creatorPfpUrl) && creatorProfilePicture != null)
        {
            // The result is used only if it is a Texture2D; a faulted task or any other result
            // leaves the texture null and the RawImage disabled.
            var pfpTask = RestUtility.DispatchRequest("GET", creatorPfpUrl, null, null, null, false, true, true);
            // IsCompleted is true after success, fault or cancellation alike, so this wait always
            // ends once the task ends.
            yield return new WaitUntil(() => pfpTask.IsCompleted);

            Texture2D pfpTexture = null;
            // Reading Result on a faulted task throws, and the empty catch turns that into a
            // missing picture.
            try { pfpTexture = pfpTask.Result as Texture2D; } catch { /* ignore */ }

            creatorProfilePicture.texture = pfpTexture;
            creatorProfilePicture.enabled = pfpTexture != null;
        }

        if (string.IsNullOrWhiteSpace(courseId))
        {
            if (noResultsText != null)
            {
                noResultsText.SetActive(true);
            }
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        // The id is appended after courses/ on the base address, e.g. an id of 42 makes the path
        // end in courses/42.
        var url = $"{apiBaseUrl}courses/{courseId}";

        Task<object> task = null;
        // DispatchRequest may throw before returning a task; that case is logged and the spinner
        // hidden, but the no-results object stays hidden.
        try
        {
            task = RestUtility.DispatchRequest("GET", url, null, null, null, false, false, true, null, null, null, true, true, true);
        }
        catch (Exception e)
        {
            Debug.LogError("[CourseDescriptionPage] Failed to dispatch request: " + e.Message);
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        yield return new WaitUntil(() => task.IsCompleted);

        object resultObj = null;
        // Faults surface when Result is read; a message containing "404" is treated as a missing
        // course and shows the no-results object, while any other error is only logged.
        try { resultObj = task.Result; }
        catch (Exception ex)
        {
            // Possibly a 404
            if (ex.Message != null && ex.Message.Contains("404"))
            {
                Debug.LogWarning("[CourseDescriptionPage] Course not found (404).");

                if (noResultsText != null)
                {
                    noResultsText.SetActive(true);
                }

                if (loadingSpinner != null)
                {
                    loadingSpinner.SetActive(false);
                }
                yield break;
            }

            Debug.LogError("[CourseDescriptionPage] Request error: " + ex.Message);

            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        // Expect a JSON object
        if (resultObj is not JObject response)
        {
            // Any result that is not a JSON object, including null, is handled like a course that
            // was not found.
            Debug.LogWarning("[CourseDescriptionPage] Unexpected response format.");

            if (noResultsText != null)
            {
                noResultsText.SetActive(true);
            }

            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
            yield break;
        }

        // Set main fields
        var title = response["title"]?.ToString();
        if (titleText != null)
        {
            // Emojis are stripped from the title only; the description below is shown as received.
            titleText.text = TextUtility.StripEmojis(title) ?? string.Empty;
        }

        var description = response["description"]?.ToString();
        if (descriptionText != null)
        {
            descriptionText.text = description ?? string.Empty;
        }

        if (descriptionScrollView != null)
        {
            // Enabled once a valid course object has arrived; nothing in this class hides it
            // again.
            descriptionScrollView.SetActive(true);
        }

        var thumbnailUrl = response["thumbnail"]?.ToString();
        if (!string.IsNullOrEmpty(thumbnailUrl) && thumbnailImage != null)
        {
            // Same texture handling as the creator picture; with no URL the thumbnail stays hidden
            // as ClearUI left it.
            var thumbTask = RestUtility.DispatchRequest("GET", thumbnailUrl, null, null, null, false, true, true);
            yield return new WaitUntil(() => thumbTask.IsCompleted);

            Texture2D thumbTex = null;
            try { thumbTex = thumbTask.Result as Texture2D; } catch { }

            thumbnailImage.texture = thumbTex;
            thumbnailImage.enabled = thumbTex != null;
        }


        // Populate lessons
        var lessons = response["lessons"] as JArray;
        // Stays false unless at least one lesson produced an entry component, so the no-results
        // object shows for a missing or empty lessons array, a missing prefab or content, or
        // entries lacking ExperienceEntryMinimal.
        var hasLessons = false;

        if (lessons != null && experienceEntryPrefab != null && content != null)
        {
            for (var i = 0; i < lessons.Count; i++)
            {
                // Items that are not JSON objects are skipped without creating anything.
                if (lessons[i] is not JObject lesson) continue;

                var id = lesson["id"]?.ToString();
                var lessonTitle = lesson["title"]?.ToString();
                var lessonThumbUrl = lesson["thumbnail"]?.ToString();

                // Instantiate the minimal entry prefab
                var go = Instantiate(experienceEntryPrefab, content);
                // An instance without ExperienceEntryMinimal stays under content but does not
                // count toward hasLessons.
                var entry = go.GetComponent<ExperienceEntryMinimal>();

                if (entry == null) continue;

                // Only the id, title, thumbnail URL and the page's creatorId come from the data;
                // the remaining fields are fixed values.
                var data = new ExperienceEntryMinimal.Data
                {
                    Id = id,
                    Title = lessonTitle,
                    Creator = null,
                    CreatorId = creatorId,
                    Rating = 0f,
                    RatingCount = 0,
                    ImageUrl = lessonThumbUrl,
                    Description = string.Empty,
                    IsFeatured = false,
                    IsVxr = false
                };

                entry.Populate(data);

                if (!string.IsNullOrEmpty(lessonThumbUrl))
                {
                    var lessonThumbTask = RestUtility.DispatchRequest(
                        "GET", lessonThumbUrl, null, null, null, false, true, true);

                    // Each lesson thumbnail is awaited before the next lesson is instantiated, so
                    // entries appear one at a time and a slow image delays the rest of the list.
                    yield return new WaitUntil(() => lessonThumbTask.IsCompleted);

                    Texture2D lessonThumb = null;
                    try { lessonThumb = lessonThumbTask.Result as Texture2D; } catch { }

                    // A failed or non-texture result leaves the entry as Populate set it.
                    if (lessonThumb != null)
                    {
                        entry.SetThumbnail(lessonThumb);
                    }
                }

                hasLessons = true;
            }
        }

        // Check if no lessons are found
        if (noResultsText != null)
        {
            noResultsText.SetActive(!hasLessons);
        }

        if (loadingSpinner != null)
        {
            loadingSpinner.SetActive(false);
        }

        currentLoadCoroutine = null;
    }

    /// <summary>
    /// Blanks every bound text and disables both images so nothing from the previous course shows
    /// while the new one loads.
    /// </summary>
    private void ClearUI()
    {
        if (titleText != null)
        {
            titleText.text = string.Empty;
        }

        if (descriptionText != null)
        {
            descriptionText.text = string.Empty;
        }

        if (creatorNameText != null)
        {
            creatorNameText.text = string.Empty;
        }

        if (thumbnailImage != null)
        {
            thumbnailImage.texture = null;
            thumbnailImage.enabled = false;
        }

        if (creatorProfilePicture != null)
        {
            creatorProfilePicture.texture = null;
            creatorProfilePicture.enabled = false;
        }

        ClearContentChildren();
    }

    private void ClearContentChildren()
    {
        if (content == null)
        {
            return;
        }

        // Destroy takes effect at the end of the frame, so the children stay in content for now;
        // counting down by index still visits each one exactly once.
        for (var i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
}
