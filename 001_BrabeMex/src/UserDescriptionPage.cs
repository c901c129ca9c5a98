/*
 * Fills a creator profile page with a name, bio, profile picture and a list of the creator's
 * lessons built from a prefab. SetUserId stops any earlier load and starts a coroutine that clears
 * the page, sends an authorized GET for the creator's bio and lessons, waits for the task without
 * blocking the frame, and then reads the JSON reply. The profile picture loads first so its
 * texture can be handed to every lesson entry, and each entry's thumbnail then loads one after
 * another. The spinner is turned off on every exit path, and Close hands control back to
 * CatalogManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using RTLTMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BrabeMex.Startup;
using BRATAREL;
using VALVIVELAccount = BrabeMex.Startup.VXRAccount;

public class UserDescriptionPage : MonoBehaviour
{
    [Header("UI References")]
    public RTLTextMeshPro nameText;
    public RTLTextMeshPro descriptionText;
    public RawImage profilePicture;
    public RectTransform content;
    public GameObject catalogEntryPrefab;
    public GameObject loadingSpinner;
    public GameObject noResultsText;

    private const string apiBaseUrl = "https://api.peltevo.example/api/v1/";
    private string testKey = "YOUR_TEST_KEY";

    /// <summary>
    /// Handle of the running load, so a new SetUserId can stop it before it writes any more to the
    /// page.
    /// </summary>
    private Coroutine currentLoadCoroutine;

    public void Close()
    {
        if (CatalogManager.Instance != null)
        {
            CatalogManager.Instance.CloseUserDescriptionPage();
        }
    }

    private void OnDestroy()
    {
        // Stops the load coroutine first so it cannot go on to build more entries during teardown.
        StopAllCoroutines();
        if (profilePicture != null)
        {
            profilePicture.texture = null;
            profilePicture.enabled = false;
        }
        ClearContentChildren();
    }

    public void SetUserId(string userId)
    {
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;
        }
        currentLoadCoroutine = StartCoroutine(LoadUserBioAndLessons(userId));
    }

    private IEnumerator LoadUserBioAndLessons(string userId)
    {
        if (loadingSpinner != null) loadingSpinner.SetActive(true);
        if (noResultsText != null) noResultsText.SetActive(false);

        if (nameText != null) nameText.text = string.Empty;
        if (descriptionText != null) descriptionText.text = string.Empty;
        if (profilePicture != null)
        {
            profilePicture.texture = null;
            profilePicture.enabled = false;
        }
        // The page is emptied before the id check, so an empty id shows a blank page with the
        // no-results marker rather than the previous creator.
        ClearContentChildren();

        if (string.IsNullOrWhiteSpace(userId))
        {
            if (noResultsText != null) noResultsText.SetActive(true);
            if (loadingSpinner != null) loadingSpinner.SetActive(false);
            yield break;
        }

        string url = "https://api.peltevo.example/api/v1/" + "lessons/creators/" + userId + "/bio";

        Dictionary<string, string> headers = new Dictionary<string, string>();
        // Authorization uses the token held by the account singleton's apiKey.
        headers["Authorization"] = "Bearer " + VALVIVELAccount.Instance.apiKey.token;

        // Call API
        Task<object> apiTask = null;
        try
        {
            // The reply is expected as a JObject; a dispatch that throws right away ends the load
            // with the spinner hidden and the no-results marker left off.
            apiTask = RestUtility.DispatchRequest("GET", url, null, headers, null, false, false, true, null, null, null, false, null);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError("[UserDescriptionPage] Failed to dispatch request: " + e.Message);
            if (loadingSpinner != null) loadingSpinner.SetActive(false);
            yield break;
        }

        // Polled once per frame, so the main thread is not blocked; Result below is read only
        // after completion and throws if the task faulted.
        yield return new UnityEngine.WaitUntil(() => apiTask.IsCompleted);

        object apiResult = null;
        try
        {
            apiResult = apiTask.Result;
        }
        catch (System.Exception e)
        {
            // If creator has no AI lessons, API returns 404 error
            if (e.Message != null && e.Message.Contains("404"))
            {
                UnityEngine.Debug.LogWarning("[UserDescriptionPage] Creator has no AI lessons (404).");
                if (noResultsText != null) noResultsText.SetActive(true);
                if (loadingSpinner != null) loadingSpinner.SetActive(false);
                yield break;
            }
            UnityEngine.Debug.LogError("[UserDescriptionPage] Request error: " + e.Message);
            if (loadingSpinner != null) loadingSpinner.SetActive(false);
            yield break;
        }

        // Any other result type, including null, is treated as no results.
        JObject response = apiResult as JObject;
        if (response == null)
        {
            UnityEngine.Debug.LogWarning("[UserDescriptionPage] Unexpected response format.");
            if (noResultsText != null) noResultsText.SetActive(true);
            if (loadingSpinner != null) loadingSpinner.SetActive(false);
            yield break;
        }

        // Parse creator info
        Texture2D creatorProfileTexture = null;
        var creator = response["creator"] as JObject;
        if (creator != null)
        {
            string name = creator["name"]?.ToString();
            if (nameText != null) nameText.text = name ?? string.Empty;

            string picUrl = creator["pfp"]?.ToString();
            if (!string.IsNullOrEmpty(picUrl) && profilePicture != null)
            {
                bool done = false;
                // After the loader, at most one extra frame is given for the callback;
                // creatorProfileTexture stays null for the entries if the callback has not run by
                // then.
                yield return CatalogImageManager.LoadTexture(picUrl, texture =>
                {
                    creatorProfileTexture = texture;
                    profilePicture.texture = creatorProfileTexture;
                    profilePicture.enabled = creatorProfileTexture != null;
                    done = true;
                });
                if (!done) yield return null;
            }
        }

        // Parse bio
        string bio = response["bio"]?.ToString();
        if (descriptionText != null) descriptionText.text = bio ?? string.Empty;

        // Parse lessons
        var lessons = response["lessons"] as JArray;
        bool anyEntries = false;

        // Entries are built only when the reply holds a lessons array and both the prefab and
        // content are set; otherwise the no-results marker is shown.
        if (lessons != null && catalogEntryPrefab != null && content != null)
        {
            for (int i = 0; i < lessons.Count; i++)
            {
                var lesson = lessons[i] as JObject;
                if (lesson == null) continue;

                string lessonId = lesson["id"]?.ToString();
                string lessonName = lesson["name"]?.ToString();
                // A missing or malformed rating field falls back to 0 instead of failing the whole
                // list.
                float rating = SafeFloat(lesson["rating"], 0f);
                int ratingCount = SafeInt(lesson["rating_count"], 0);
                string imageUrl = lesson["image"]?.ToString();

                GameObject entryObj = Instantiate(catalogEntryPrefab, content);
                var entryHandler = entryObj.GetComponent<CatalogEntry_UserDescriptionPage>();
                // An instance without the entry component stays under content but does not count
                // toward anyEntries.
                if (entryHandler == null) continue;

                var data = new CatalogEntry_UserDescriptionPage.Data
                {
                    Id = lessonId,
                    Title = lessonName,
                    Creator = null,
                    CreatorId = userId,
                    Rating = rating,
                    RatingCount = ratingCount,
                    ImageUrl = imageUrl,
                    Description = string.Empty,
                    IsFeatured = false,
                    IsVxr = false
                };

                entryHandler.Populate(data);
                entryHandler.SetCreator(creatorProfileTexture);

                if (!string.IsNullOrEmpty(imageUrl))
                {
                    bool done = false;
                    // Thumbnails load one at a time, so N lessons with images take at least N
                    // loader waits before the spinner hides.
                    yield return CatalogImageManager.LoadTexture(imageUrl, texture =>
                    {
                        if (texture != null)
                            entryHandler.SetThumbnail(texture);
                        done = true;
                    });
                    if (!done) yield return null;
                }

                anyEntries = true;
            }
        }

        if (noResultsText != null) noResultsText.SetActive(!anyEntries);
        if (loadingSpinner != null) loadingSpinner.SetActive(false);

        currentLoadCoroutine = null;
    }

    private void ClearContentChildren()
    {
        if (content == null) return;

        // Destroy is deferred to the end of the frame, so the children stay counted and visible
        // until then; iterating from the end keeps the indices valid either way.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Accepts JSON integers and numeric strings: 12 and "12" give 12, while 4.5 or "4.5" give the
    /// fallback.
    /// </summary>
    private static int SafeInt(JToken token, int fallback)
    {
        if (token == null || token.Type == JTokenType.Null) return fallback;
        if (token.Type == JTokenType.Integer) return token.Value<int>();
        if (token.Type == JTokenType.String && int.TryParse(token.ToString(), out int result)) return result;
        return fallback;
    }

    /// <summary>
    /// Accepts floats, integers and strings parsed with the invariant culture, so "4.5" gives 4.5
    /// in any locale and "4,5" gives the fallback.
    /// </summary>
    private static float SafeFloat(JToken token, float fallback)
    {
        if (token == null || token.Type == JTokenType.Null) return fallback;
        if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            return token.Value<float>();
        if (token.Type == JTokenType.String &&
            float.TryParse(token.ToString(), System.Globalization.NumberStyles.Float,
                           System.Globalization.CultureInfo.InvariantCulture, out float result))
            return result;
        return fallback;
    }
}
