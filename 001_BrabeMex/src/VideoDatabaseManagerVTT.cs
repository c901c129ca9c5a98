/*
 * Loads the video catalog for three categories (field trips, job shadows and 2D videos) one after
 * another, then merges them into fullVideoDatabase. For each category, LoadJSON checks for a local
 * cache file and sends a GET request. The request carries If-Modified-Since when both a saved
 * timestamp and the cache exist. LoadJSON then parses a fresh server list (tagging each video with
 * its category and rewriting the cache), or reads the cache on a 304. If the request fails, it
 * falls back to the cache, or raises the no-data event when there is no cache. Only when the
 * merged catalog holds at least one video is isReady set and the menu built.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine.Events;
using Newtonsoft.Json;
using System;

public class VideoDatabaseManagerVTT : MonoBehaviour
{
    public MenuManager_FieldTripsVTT menuManager;
    public PreviewManager previewManager;
    public bool offlineTest = false;
    public UnityEvent eventsOnNoConnection, eventsOnNoData;

    [HideInInspector]
    public bool isReady;

    /// <summary>
    /// Set again at the start of every LoadJSON call, so it describes the cache file of the
    /// category being loaded.
    /// </summary>
    private bool cacheNull = true;
    private readonly string localVidJsonTD = "videoDataTD.JSON";
    private readonly string localVidJsonGT = "videoDataGT.JSON";
    private readonly string localVidJsonJS = "videoDataJS.JSON";
    private VideoDatabaseVTT videoDatabaseGT;
    private VideoDatabaseVTT videoDatabaseJS;
    private VideoDatabaseVTT videoDatabaseTD;
    public VideoDatabaseVTT fullVideoDatabase;
    private List<VideoVTT> videosGT;
    private List<VideoVTT> videosJS;
    private List<VideoVTT> videosTD;

    private void Start()
    {
        videosGT = new List<VideoVTT>();
        videosJS = new List<VideoVTT>();
        videosTD = new List<VideoVTT>();
        StartCoroutine(LoadGlobalTraveler());
    }

    //Combine the lists of videos into one db
    IEnumerator LoadGlobalTraveler()
    {
        // Each yield finishes one load before the next starts, so the shared cacheNull flag and
        // the per-category databases are never written by two loads at once.
        yield return LoadJSON("360-Video-Database", "360FieldTripDatabase.json", localVidJsonGT, GTTBrowser.GTFieldTrip);
        yield return LoadJSON("360-Video-Database", "360JobShadowDatabase.json", localVidJsonJS, GTTBrowser.JobShadow);
        yield return LoadJSON("2D-Video-Database", "2dVideoDatabase.json", localVidJsonTD, GTTBrowser.TwoDVideo);

        // Categories that never got a database are null, and the combining constructor skips them.
        fullVideoDatabase = new VideoDatabaseVTT(videoDatabaseGT, videoDatabaseJS, videoDatabaseTD);
        DebugLogAdditionalInfo.AddAdditionalInfo("fullVideoDatabase populated", "GlobalTraveler", false);

        if ((fullVideoDatabase != null) && (fullVideoDatabase.videos != null) && (fullVideoDatabase.videos.Count != 0))
        {
            DebugLogAdditionalInfo.AddAdditionalInfo($"Global Traveler ready with {fullVideoDatabase.videos.Count} videos in fullVideoDatabase", "GlobalTraveler", false);
            isReady = true;
            menuManager.StartMenuGeneration();
        }
    }

    IEnumerator LoadJSON(string server, string serverFile, string localFile, GTTBrowser browser)
    {
        DebugLogAdditionalInfo.AddAdditionalInfo($"LoadJSON for {browser}", "GlobalTraveler", false);
        UnityWebRequest www = UnityWebRequest.Get(NorveVikLinks.MediaBlob + "/" + server + "/" + serverFile);

        if (!File.Exists(Path.Combine(Application.persistentDataPath, localFile)))
        {
            Debug.Log(localFile + " not found");
            cacheNull = true;
        }
        else
        {
            Debug.Log(localFile + " found");
            cacheNull = false;
        }

        Debug.Log(PlayerPrefs.GetString($"LastUpdated-{browser}", "null"));
        // The header is sent only when there is both a saved timestamp and a cache file; with no
        // cache, the full list must come back, so no condition is set.
        if (PlayerPrefs.GetString($"LastUpdated-{browser}", "null") != "null" && !cacheNull)
        {
            Debug.Log("Setting Header");
            www.SetRequestHeader("If-Modified-Since", PlayerPrefs.GetString($"LastUpdated-{browser}"));
        }
        else
        {
            // With no usable timestamp, the current UTC time is saved in HTTP date form with "
            // GMT" added, to be sent as If-Modified-Since on a later run.
            string time = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss");
            PlayerPrefs.SetString($"LastUpdated-{browser}", time + " GMT");
        }

        yield return www.SendWebRequest();

        // offlineTest forces this branch even when the request succeeded.
        if (www.result != UnityWebRequest.Result.Success || offlineTest) //No connection
        {
            Debug.Log(www.error);
            Debug.Log("OFFLINE");
            menuManager.offlineMode = true;
            if (cacheNull)
            {
                eventsOnNoData.Invoke();
                menuManager.noData = true;
            }
            else
            {
                ImportJSONCache(browser, localFile);
                eventsOnNoConnection.Invoke();
            }
        }
        else
        {
            Debug.Log("ONLINE");
            Debug.Log($"Reponse Code: {www.responseCode}");
            Debug.Log($"CacheNull = {cacheNull}");
            
            //Good Connection. Load Successful!
            //Response code != 304: New content, load, update local cache
            if (cacheNull || (www.responseCode == 200))
            {
                string jsonString = www.downloadHandler.text;
                List<VideoVTT> videoJsonObject = null;
                try
                {
                    videoJsonObject = JsonConvert.DeserializeObject<List<VideoVTT>>(jsonString);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to parse JSON for {browser}. Exception: {e}");
                    // The request is disposed before each yield break, because these paths skip
                    // the Dispose at the end.
                    if (!cacheNull)
                    {
                        ImportJSONCache(browser, localFile);
                        www.Dispose();
                        yield break;
                    }
                    else
                    {
                        eventsOnNoData.Invoke();
                        menuManager.noData = true;
                        www.Dispose();
                        yield break;
                    }
                }

                // A body of JSON null deserializes to null; replacing it with an empty list keeps
                // the loop and the database code working.
                if (videoJsonObject == null) videoJsonObject = new List<VideoVTT>(); //If there are no videos in the DB, set this to prevent null object exceptions
                for (int i = 0; i < videoJsonObject.Count; i++) //Tag each video with its browser type
                {
                    // browserCode stores the enum's integer value: 0, 1 or 2.
                    videoJsonObject[i].browserCode = (int)browser;
                }

                switch (browser)
                {
                    case GTTBrowser.GTFieldTrip:
                        videosGT.Clear();
                        videosGT.AddRange(videoJsonObject);
                        videoDatabaseGT = new VideoDatabaseVTT(videosGT);
                        break;
                    case GTTBrowser.JobShadow:
                        videosJS.Clear();
                        videosJS.AddRange(videoJsonObject);
                        videoDatabaseJS = new VideoDatabaseVTT(videosJS);
                        break;
                    case GTTBrowser.TwoDVideo:
                        videosTD.Clear();
                        videosTD.AddRange(videoJsonObject);
                        videoDatabaseTD = new VideoDatabaseVTT(videosTD);
                        break;
                    default:
                        break;
                }

                // The cache is written from the database just built, so it holds the same videos
                // with browserCode already set.
                ExportJSONCache(browser, localFile);
            }
            //Response code == 304: Cached content was fetched, no new data, load local database
            else
            {
                ImportJSONCache(browser, localFile);
            }
        }

        www.Dispose();
    }

    void ExportJSONCache(GTTBrowser browser, string localFile)
    {
        string json;
        VideoDatabaseVTT db;
        switch (browser)
        {
            case GTTBrowser.GTFieldTrip:
                db = videoDatabaseGT;
                break;
            case GTTBrowser.JobShadow:
                db = videoDatabaseJS;
                break;
            case GTTBrowser.TwoDVideo:
                db = videoDatabaseTD;
                break;
            default:
                db = videoDatabaseGT;
                break;
        }
        // The cache is an object that wraps the videos field, unlike the bare array parsed from
        // the server, so ImportJSONCache reads it back with JsonUtility as a VideoDatabaseVTT.
        json = JsonUtility.ToJson(db, true);
        FileStream fs = new FileStream(Path.Combine(Application.persistentDataPath, localFile), FileMode.OpenOrCreate);
        // OpenOrCreate keeps the old bytes, so the length is cut to zero first; otherwise a
        // shorter new JSON would leave old text after it.
        fs.SetLength(0);
        // GetBytes writes no byte-order mark even when true is passed; that flag only affects the
        // preamble.
        byte[] info = new System.Text.UTF8Encoding(true).GetBytes(json);
        fs.Write(info, 0, info.Length);
        fs.Close();
        Debug.Log("JSON Exported!");
    }

    void ImportJSONCache(GTTBrowser browser, string localFile)
    {
        // This is only reached when the cache file was found at the start of LoadJSON.
        StreamReader r = new StreamReader(Path.Combine(Application.persistentDataPath, localFile));
        string json = r.ReadToEnd().ToString();
        switch (browser)
        {
            case GTTBrowser.GTFieldTrip:
                videoDatabaseGT = JsonUtility.FromJson<VideoDatabaseVTT>(json);
                break;
            case GTTBrowser.JobShadow:
                videoDatabaseJS = JsonUtility.FromJson<VideoDatabaseVTT>(json);
                break;
            case GTTBrowser.TwoDVideo:
                videoDatabaseTD = JsonUtility.FromJson<VideoDatabaseVTT>(json);
                break;
            default:
                break;
        }
        r.Close();
        Debug.Log("JSON Imported!");
    }

    //Browser specficic code for inference purposes
    public enum GTTBrowser
    {
        /// <summary>
        /// The integer values are stored in browserCode and the names form the PlayerPrefs keys,
        /// such as "LastUpdated-JobShadow", so reordering or renaming these changes how saved data
        /// is read.
        /// </summary>
        GTFieldTrip,
        JobShadow,
        TwoDVideo
    }
}
