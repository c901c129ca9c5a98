using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PreviewManager : MonoBehaviour
{
    public Transform row;
    public VideoDatabaseManagerVTT videoDatabaseManager;
    public GameObject thumbnailPrefab;
    private bool videosLoaded;
    private List<VideoVTT> previewVideos;

    private void Awake()
    {
        previewVideos = new List<VideoVTT>();
    }
    /// <summary>
    /// The flag is set once the database is ready, so a row switched off while waiting waits anew
    /// when enabled again, and enabling the row again never builds a second set of thumbnails.
    /// </summary>
    private void OnEnable()
    {
        if (!videosLoaded)
        {
            StartCoroutine(LoadPreviewVideos());
        }
    }

    IEnumerator LoadPreviewVideos()
    {
        //Wait until database is loaded
        yield return new WaitUntil(() => videoDatabaseManager.isReady);
        if (videosLoaded) yield break;
        videosLoaded = true;

        //Find all videos with previe tag
        foreach (VideoVTT video in videoDatabaseManager.fullVideoDatabase.videos)
        {
            // A video needs an exact "Preview" entry in its tags to appear in this row.
            if (video.tags.Contains("Preview"))
            {
                previewVideos.Add(video);
            }
        }

        //Create thumbnails for each
        foreach (VideoVTT video in previewVideos)
        {
            GameObject thumbnailObj = Instantiate(thumbnailPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
            // Passing false keeps the prefab's local layout relative to the row instead of
            // preserving its world position.
            thumbnailObj.transform.SetParent(row, false);

            //Create a video thumbnail object and set it up
            VideoThumbnailVTT videoThumbnail = thumbnailObj.GetComponent<VideoThumbnailVTT>();
            videoThumbnail.video = video;
            videoThumbnail.SetThumbnail();
        }
    }

}
