/*
 * Lists the field-trip videos saved on the device as rows in a scroll view, and keeps the panel's
 * labels in the chosen language. Each time the panel is enabled, the old rows are destroyed and
 * the list is rebuilt from the files in the FieldTrips folder. Each file is matched to an entry in
 * the video database manager's combined catalog by an id cut from its file name, and files with no
 * matching entry are dropped. The rows are kept in one list, which delete-all, row removal and the
 * language refresh all work on.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyTripsManager : MonoBehaviour
{
    //Singleton instance
    private static MyTripsManager instance;
    public static MyTripsManager Instance { get { return instance; } }
    public VideoDatabaseManagerVTT videoDatabaseManager;
    public GameObject myTripsRowPrefab;
    public RectTransform content;
    public TextMeshProUGUI noVidsMsg;
    public float rowHeight = 50;

    [Header("Language Text Refs")]
    public TextMeshProUGUI myTripsText;
    public GameObject myTripsArabic;
    public TextMeshProUGUI deleteAllText;

    private List<MyTripRow> downloadedVideos;

    /// <summary>
    /// Keeps a single instance: a duplicate destroys its own GameObject, and the first one becomes
    /// Instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

        // OnEnable replaces this list again; creating it here makes sure a list exists from the
        // start.
        downloadedVideos = new List<MyTripRow>();
    }

    private void OnEnable()
    {
        Debug.Log("Calling from OnEnable : " + gameObject.name);
        //Clear content 
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        // The height is reset to zero here and set again from the new row count at the end of
        // PopulateList.
        content.sizeDelta = Vector2.zero;
        downloadedVideos = new List<MyTripRow>();
        PopulateList();
    }
    private void PopulateList()
    {
        int videoCount = 0;
        // Each file in this folder becomes one candidate row, so the lookup below needs
        // fullVideoDatabase to be loaded already.
        string[] files = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "FieldTrips/"));
        foreach (var file in files)
        {
            //Create a trip row for each local video
            var newRow = Instantiate(myTripsRowPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
            newRow.transform.SetParent(content, false);
            MyTripRow tr = newRow.GetComponent<MyTripRow>();

            //Search database for the video by the id in the file name
            VideoVTT tempVideo = videoDatabaseManager.fullVideoDatabase.videos.Find(video => video.id == file.Substring(file.Length - 12, 8)); //12 is the index of where the id (in the filename) starts from the end of the file name

            // A file with no catalog entry gets no row and is not counted.
            if (tempVideo == null)
            {
                Destroy(newRow);
                continue;
            }

            tr.video = tempVideo;
            tr.SetVideoInfo();
            downloadedVideos.Add(tr);

            videoCount++;
        }
        Debug.LogFormat("Count of local videos : {0}", videoCount);
        // The content is as tall as all the rows together; for example, 3 videos at a rowHeight of
        // 50 give 150.
        content.sizeDelta = new Vector2(0, Mathf.Ceil(videoCount * rowHeight));

        // The empty-list message shows only when no file matched a catalog entry.
        if (videoCount == 0)
        {
            noVidsMsg.gameObject.SetActive(true);
        }
        else
        {
            noVidsMsg.gameObject.SetActive(false);
        }
    }

    public void DeleteAllVideos()
    {
        // The loop runs over a copy, so it still works if a row calls RemoveFromList while it
        // deletes itself.
        List<MyTripRow> itemsToDel = new List<MyTripRow>(downloadedVideos);
        if (downloadedVideos.Count > 0)
        {
            foreach (MyTripRow row in itemsToDel)
            {
                row.DeleteVideo();
            }
            downloadedVideos = new List<MyTripRow>();
        }
    }

    /// <summary>
    /// Called when a mytrip row deleted itself from the list
    /// </summary>
    public void RemoveFromList(MyTripRow row)
    {
        downloadedVideos.Remove(row);
    }

    /// <summary>
    /// Arabic shows a separate myTripsArabic object in place of myTripsText, and any language not
    /// listed falls back to the English strings.
    /// </summary>
    public void UpdateLanguageUI(string language)
    {
        if (language == "Arabic")
        {
            deleteAllText.text = "حذف الكل";
            myTripsArabic.SetActive(true);
            myTripsText.gameObject.SetActive(false);
            noVidsMsg.text = "لم يتم تحميل أي رحلات ميدانية. يرجى الاتصال بشبكة الواي فاي لتحميل رحلات ميدانية للاستخدام في وضع عدم الاتصال.";
        }
        else
        {
            switch (language)
            {
                case "English":
                    deleteAllText.text = "Delete All";
                    myTripsText.text = "My Trips";
                    noVidsMsg.text = "No field trips downloaded. Please connect to wifi to download field trips for offline use.";
                    break;
                case "German":
                    deleteAllText.text = "Alles löschen";
                    myTripsText.text = "Meine Ausflüge";
                    noVidsMsg.text = "Keine Exkursionen heruntergeladen. Bitte verbinden Sie sich mit WLAN, um Exkursionen für den Offline-Modus herunterzuladen.";
                    break;
                case "Spanish":
                    deleteAllText.text = "Borrar todo";
                    myTripsText.text = "Mis viajes";
                    noVidsMsg.text = "No se han descargado excursiones. Por favor, conéctese a WiFi para descargar excursiones para su uso sin conexión.";
                    break;
                case "French":
                    deleteAllText.text = "Supprimer tout";
                    myTripsText.text = "Mes voyages";
                    noVidsMsg.text = "Aucune sortie scolaire téléchargée. Veuillez vous connecter au WiFi pour télécharger des sorties scolaires à utiliser hors ligne.";
                    break;
                default:
                    deleteAllText.text = "Delete All";
                    myTripsText.text = "My Trips";
                    noVidsMsg.text = "No field trips downloaded. Please connect to wifi to download field trips for offline use.";
                    break;
            }
            myTripsArabic.SetActive(false);
            myTripsText.gameObject.SetActive(true);
        }

        // Each row redraws its info after the labels change; the null check only matters if this
        // runs before Awake has created the list.
        if (downloadedVideos != null)
        {
            foreach (var item in downloadedVideos)
            {
                item.SetVideoInfo();
            }
        }

    }
}
