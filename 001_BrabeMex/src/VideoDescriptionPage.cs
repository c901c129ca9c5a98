/*
 * Drives a single detail page for one video. SetPageInfo opens it and records the video's id, run
 * time, browser code and 2D flag, which the play, download and delete handlers later read. The
 * page has two button states, cached and not cached, chosen by whether the video's mp4 exists in
 * persistent storage and switched again after a download or a delete. UpdateLanguageUI fills
 * title, description and labels for the current language and can be called again on its own. A
 * cached video's thumbnail is read from disk; otherwise the texture passed in is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;
using UnityEngine.Networking;
using UnityEngine.UI;

public class VideoDescriptionPage : MonoBehaviour
{
    //Variable setup
    private static VideoDescriptionPage instance;
    /// <summary>
    /// Set by the first instance to wake; other scripts reach the page through it.
    /// </summary>
    public static VideoDescriptionPage Instance { get { return instance; } }

    [Header("References")]
    public VideoManagerVTT videoManager;
    public GameObject UIGroup;
    public GameObject background;
    public RawImage thumbnail;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI runTime;
    public GameObject loadScreen;
    public GameObject downloadPanel;
    public TextMeshProUGUI deleteMessage;
    public TextMeshProUGUI deleteMessageArabic;

    [Header("Buttons")]
    public GameObject playButtonStreaming;
    public GameObject playButtonCached;
    public GameObject downloadButton;
    public GameObject deleteButton;

    [Header("Arabic References")]
    public TextMeshProUGUI titleArabic;
    public TextMeshProUGUI descriptionArabic;
    public GameObject descriptionLabelArabic;

    /// <summary>
    /// Stored by SetPageInfo; every later handler acts on these values, so none should run before
    /// the page has been set.
    /// </summary>
    private string videoID;
    private string runTimeValue;
    private int browserCode;
    private bool is2D;

    private void Awake()
    {
        //If instance already exists - destroy
        if (instance != null && instance != this)
        {
            // A second copy removes its whole GameObject, leaving the first instance in place.
            Destroy(this.gameObject);
            return;
        }

        //Set the instance to that class
        instance = this;
    }

    public void SetPageInfo(string titleText, string descriptionText, string runTimeText, string id, bool is2dBool, int browser, bool allowDelete, Texture imageParam)
    {
        loadScreen.SetActive(true);
        background.SetActive(true);
        UIGroup.SetActive(true);
        videoID = id;
        runTimeValue = runTimeText;
        browserCode = browser;
        is2D = is2dBool;

        // The file check decides the button state; MyTripRow reads this same path for its file
        // size.
        if(File.Exists(Path.Combine(Application.persistentDataPath, "FieldTrips/" + id + ".mp4")))
        {
            SetButtons(true);
            // Runs asynchronously, so the load screen is hidden before the disk thumbnail arrives
            // and the previous texture stays visible until then.
            StartCoroutine(LoadLocalThumbnail(id));
            loadScreen.SetActive(false);
        }    
        else
        {
            SetButtons(false);
            thumbnail.texture = imageParam;
            loadScreen.SetActive(false);
        }
        // This must follow SetButtons, which turns the delete button on for cached videos;
        // reversing the order would let it reappear.
        if(!allowDelete)
        {
            deleteButton.SetActive(false);
        }

        // Called last so the text uses the id just stored.
        UpdateLanguageUI();
    }

    public void UpdateLanguageUI()
    {
        Debug.Log("Updating Description UI");

        // The Arabic branch swaps to separate components and leaves the Arabic delete message's
        // text as it is, changing only which objects are visible.
        if(MenuManager_FieldTripsVTT.Instance.Language == "Arabic")
        {
            titleArabic.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(videoID);
            descriptionArabic.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoDescription(videoID);
            runTime.text = runTimeValue;

            title.gameObject.SetActive(false);
            titleArabic.gameObject.SetActive(true);
            description.gameObject.SetActive(false);
            descriptionArabic.gameObject.SetActive(true);
            descriptionLabel.gameObject.SetActive(false);
            descriptionLabelArabic.SetActive(true);
            deleteMessage.gameObject.SetActive(false);
            deleteMessageArabic.gameObject.SetActive(true);
        }
        else
        {
            string descriptionLabelContents;
            string deleteMessageContents;
            // Only English has a colon on the label; any unlisted language gets English wording
            // with the label lacking the colon.
            switch (MenuManager_FieldTripsVTT.Instance.Language)
            {
                case "English":
                    descriptionLabelContents = "Information:";
                    deleteMessageContents = "Are you sure you want to delete this field trip from local storage?";
                    break;
                case "German":
                    descriptionLabelContents = "Informationen";
                    deleteMessageContents = "Sind Sie sicher, dass Sie diese Exkursion aus dem lokalen Speicher löschen möchten?";
                    break;
                case "Spanish":
                    descriptionLabelContents = "Información";
                    deleteMessageContents = "¿Estás seguro/a de que deseas eliminar esta excursión del almacenamiento local?";
                    break;
                case "French":
                    descriptionLabelContents = "Information";
                    deleteMessageContents = "Êtes-vous sûr(e) de vouloir supprimer cette sortie scolaire de la mémoire locale ?";
                    break;
                default:
                    descriptionLabelContents = "Information";
                    deleteMessageContents = "Are you sure you want to delete this field trip from local storage?";
                    break;
            }
            title.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(videoID);
            description.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoDescription(videoID);
            runTime.text = runTimeValue;
            descriptionLabel.text = descriptionLabelContents;

            title.gameObject.SetActive(true);
            titleArabic.gameObject.SetActive(false);
            description.gameObject.SetActive(true);
            descriptionArabic.gameObject.SetActive(false);
            descriptionLabel.gameObject.SetActive(true);
            descriptionLabelArabic.SetActive(false);
            deleteMessage.text = deleteMessageContents;
            deleteMessage.gameObject.SetActive(true);
            deleteMessageArabic.gameObject.SetActive(false);
        }
    }

    public void PlayStreamedVideo()
    {
        videoManager.PlayVideo(videoID, is2D, browserCode, false);
    }

    public void PlayCachedVideo()
    {
        videoManager.PlayVideo(videoID, is2D, browserCode, true);
    }

    public void DownloadVideo()
    {
        // The callback switches the page to its cached buttons and closes the progress panel.
        videoManager.DownloadVideo(videoID, () => 
        {
            SetButtons(true);
            downloadPanel.SetActive(false);
        });
        downloadPanel.SetActive(true);
    }

    public void CancelVideoDownload()
    {
        // Only the panel is closed; the buttons keep their uncached state.
        videoManager.CancelCurrentVideoDownload();
        downloadPanel.SetActive(false);
    }

    public void DeleteVideo()
    {
        videoManager.DeleteVideo(videoID);
        // Returns to the uncached state, which shows the download button again.
        SetButtons(false);
    }

    /// <summary>
    /// Keeps exactly one of download/delete and one of the two play buttons visible: true shows
    /// delete and cached play, false shows download and streaming play.
    /// </summary>
    private void SetButtons(bool isCached)
    {
        if(isCached)
        {
            downloadButton.SetActive(false);
            deleteButton.SetActive(true);
            playButtonStreaming.SetActive(false);
            playButtonCached.SetActive(true);
        }
        else
        {
            downloadButton.SetActive(true);
            deleteButton.SetActive(false);
            playButtonStreaming.SetActive(true);
            playButtonCached.SetActive(false);
        }
    }
    IEnumerator LoadLocalThumbnail(string id)
    {
        Debug.Log("Loading Thumbnail..");

        // Builds an absolute file URI from the local path so UnityWebRequest can read the PNG like
        // a web resource.
        Uri filePath = new Uri(Path.Combine(Application.persistentDataPath, "Thumbnails/" + id + ".png"));
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(filePath.AbsoluteUri);
        yield return www.SendWebRequest();

        // On failure the error is logged and the thumbnail keeps whatever texture it had.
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
