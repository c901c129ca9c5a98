/*
 * Rebuilds the search-results grid from the full video database each time UpdateSearchResults is
 * called. It removes the old thumbnails and lowercases the query. The query is matched against
 * each video's title, subject row title, tags and description in the current language. A thumbnail
 * is then instantiated for each match, and the content is sized to the resulting number of rows.
 */
using System.Linq;
using UnityEngine;
using BrabeMex.Startup;
using UnityEngine.UI;
using TMPro;
using System;
using static UMA.UMAMaterial;

/// <summary>
/// This script handles the logic of searching the archive based on user input.
/// </summary>

public class VideoSearchManagerVTT: MonoBehaviour {
    public VideoDatabaseManagerVTT videoDatabaseManager;
    public MenuManager_FieldTripsVTT menuManager;
    public NewVXRLInputField searchField;
    public ScrollVisibilityManager scrollVisibilityManager;

    [Header("Thumbnails")]
    public GameObject thumbnailPrefab;
    public Vector3 thumbnailSize;
    public int vidsPerRow = 5;
    public float rowHeight = 100f;

    [Header("ScrollRect References")]
    public ScrollRect scrollRect;
    public RectTransform content;

    public void UpdateSearchResults() { 
        foreach (Transform child in content) {
            Destroy(child.gameObject);
        }
        content.sizeDelta = Vector2.zero;

        // An empty query matches every video, since Contains("") is true.
        string searchValue = searchField.InputFieldText.ToLower();
        
        var videos = videoDatabaseManager.fullVideoDatabase.videos.FindAll(video =>
            MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id).ToLower().Contains(searchValue) ||
            MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageRowTitle(video.subjectCode).ToLower().Contains(searchValue) ||
            video.tags.ToLower().Contains(searchValue) ||
            MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoDescription(video.id).ToLower().Contains(searchValue));

        foreach (var video in videos) {
            GameObject newThumbnail = Instantiate(thumbnailPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
            newThumbnail.transform.SetParent(content, false);
            newThumbnail.transform.localScale = thumbnailSize;

            VideoThumbnailVTT th = newThumbnail.GetComponent<VideoThumbnailVTT>();
            th.video = video;
            th.SetVisibilityManager(scrollVisibilityManager);
            th.SetThumbnail();
        }

        // Height is whole rows times rowHeight; for example, 12 results at 5 per row give 3 rows,
        // or 300 at the default height.
        content.sizeDelta = new Vector2(0, Mathf.Ceil((float)videos.Count / vidsPerRow) * rowHeight);
    }
}
