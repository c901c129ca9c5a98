/*
 * Fills one row of locally stored videos with a localized title, a thumbnail read from disk and
 * the size of the cached file, and passes play, delete and detail requests for its video to shared
 * singletons. SetVideoInfo must run after video is assigned, since every member reads its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MyTripRow : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI titleText;
    [SerializeField] public TextMeshProUGUI titleTextArabic;
    [SerializeField] public RawImage thumbnail;
    [SerializeField] public TextMeshProUGUI fileSize;

    public VideoVTT video;

    public void SetVideoInfo()
    {
        if (MenuManager_FieldTripsVTT.Instance.Language == "Arabic")
        {
            titleTextArabic.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id);
            titleTextArabic.gameObject.SetActive(true);
            titleText.gameObject.SetActive(false);
        }
        else
        {
            titleText.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id);
            titleText.gameObject.SetActive(true);
            titleTextArabic.gameObject.SetActive(false);
        }

        // The thumbnail loads asynchronously, so the texture may still be unset when this method
        // returns.
        StartCoroutine(LoadLocalThumbnail());

        // FileInfo.Length throws if the cached mp4 is not present, so the row assumes its video
        // has already been downloaded.
        FileInfo fInfo = new FileInfo(Path.Combine(Application.persistentDataPath, "FieldTrips/" + video.id + ".mp4"));
        // Integer division truncates to whole megabytes: 2,499,999 bytes gives 2 and shows "2 MB",
        // and anything under 1,000,000 bytes shows "0 MB".
        fileSize.text = (fInfo.Length / 1000000).ToString("F0") + " MB";
    }

    public void PlayVideo()
    {
        Debug.Log("Play Video");
        // The final true requests the locally cached copy, matching the cached play handler on the
        // description page.
        VideoManagerVTT.Instance.PlayVideo(video.id, video.tags.Contains("2D"), video.browserCode, true);
    }

    public void DeleteVideo()
    {
        VideoManagerVTT.Instance.DeleteVideo(video.id);
        // The row leaves the manager's list before its GameObject is destroyed.
        MyTripsManager.Instance.RemoveFromList(this);
        Destroy(gameObject);
    }

    public void SetDescriptionPageInfo()
    {
        // Passing false hides the page's delete button, and the page receives whichever thumbnail
        // texture the row currently shows.
        VideoDescriptionPage.Instance.SetPageInfo(MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id), MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoDescription(video.id), video.runTime, video.id, video.tags.Contains("2D"), video.browserCode, false, thumbnail.texture);
    }

    IEnumerator LoadLocalThumbnail()
    {
        Debug.Log("Loading Thumbnail..");

        Uri filePath = new Uri(Path.Combine(Application.persistentDataPath, "Thumbnails/" + video.id + ".png"));
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(filePath.AbsoluteUri);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture thumbnailTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            thumbnail.texture = thumbnailTexture;
        }
    }
}
