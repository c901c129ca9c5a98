using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

namespace AIPlayer
{
    /// <summary>
    /// Singleton star panel. A click locks the rating, confirm posts it, and skip resets it.
    /// </summary>
    public class LessonRatingManager : MonoBehaviour
    {
        public List<Image> stars;
        public Color emptyStarColor;
        public Color fullStarColor;
        public GameObject confirmButton;
        public GameObject skipButton;
        public GameObject ratingParent;
        bool lockRating;
        int currentRating;

        private string baseURL = "https://api.lessonplatform.example/api/v1/";

        public static LessonRatingManager Instance
        {
            get;
            private set;
        }

        // Sets the Rating Manager like a singleton
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }

        // Shows the rating panel
        public void ShowRatingPanel()
        {
            ratingParent.SetActive(true);
        }

        // Hides the current rating panel
        void HideRatingPanel()
        {
            ratingParent.SetActive(false);
        }

        // Lights up the stars on hover to set a rating
        public void HoverRating(int index)
        {
            // After a click locks the rating, hovering no longer repaints the stars.
            if (lockRating)
                return;

            for (int i = 0; i < stars.Count; i++)
            {
                stars[i].color = (i <= index) ? fullStarColor : emptyStarColor;
            }
        }

        // Sets the rating based on the provided index (0-4 stars) and paints the stars up-to that index as well.
        public void SetRating(int index)
        {
            Debug.Log("SetRating: "+ index);
            lockRating = true;
            for (int i = 0; i < stars.Count; i++)
            {
                stars[i].color = (i <= index) ? fullStarColor : emptyStarColor;
            }

            confirmButton.SetActive(true);
            skipButton.SetActive(false);

            currentRating = index;

        }

        // Confirm the rating, posts it to the platform REST service, hides the panel, and resets the rating
        public void ConfirmRating()
        {
            StartCoroutine(PostRating());
        }

        // Skips the rating, hides the panel, and resets the rating.
        public void SkipRating()
        {
            HideRatingPanel();
            ResetRating();
        }

        // Resets the rating back to default empty stars state
        void ResetRating()
        {
            lockRating = false;
            for (int i = 0; i < stars.Count; i++)
            {
                stars[i].color = emptyStarColor;
            }

            currentRating = 0;
            confirmButton.SetActive(false);
            skipButton.SetActive(true);
        }

        // Post the current rating to the REST API for the current experience by its id
        IEnumerator PostRating()
        {
            string url = baseURL + "lessons/" + ExperienceDeserializer.Instance.ExperienceId + "/rate";

            JObject content = new JObject();
            // Index 0..4 becomes a 0.5 to 2.5 rating, for example index 4 gives 2.5.
            float rating = (currentRating + 1) * 0.5f;
            content["rating"] = rating;
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(content.ToString());

            var requestTask = RestUtility.DispatchRequest("POST", url, postData, skipParsingResponse: true);

            // wait for all to finish
            yield return new WaitUntil(() => requestTask.IsCompleted);

            // Runs before the result is checked, so the panel closes and resets whether the post
            // succeeded or failed.
            HideRatingPanel();
            ResetRating();

            if (requestTask.IsFaulted)
            {
                string err = requestTask.Exception?.GetBaseException()?.Message ?? "";
                // An empty response body makes parsing fail, but the rating was still accepted, so
                // that case is logged as success.
                bool isEmptyBodyParse =
                    err.Contains("failed to parse JSON response")
                    && err.Contains("Response body for context: ''"); // "Response body for context: ''" appears when body string length == 0

                if (isEmptyBodyParse)
                    Debug.Log("Rating saved successfully");
                else
                    Debug.LogError("Error while sending rating: " + err);
            }
            else
            {
                Debug.Log("Rating saved successfully");
            }
        }
    }
}
