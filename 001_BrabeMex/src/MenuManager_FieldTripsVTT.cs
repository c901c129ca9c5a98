/*
 * Builds a scrollable, localized video menu for three browsers (gtBrowser, jsBrowser, tdBrowser)
 * from videoDatabaseManager.fullVideoDatabase. At startup it also chooses one of three paths: log
 * in from a stored file, restore a cached session from PlayerPrefs, or show a connect-to-WiFi
 * message. StartMenuGeneration is the entry point. When not offline, it calls PopulateSubjectLists
 * for each browser, which groups that browser's videos by subject code and passes them to
 * GenerateMenu. GenerateMenu spawns a featured row, then one row per subject through AddRow, and
 * every spawned thumbnail and row also goes into the shared allVideoThumbnails and allMenuRows
 * lists. UpdateLanguageUI uses those lists to retitle everything whenever the Language field
 * changes, and the chosen language is saved under the PlayerPrefs key "Language".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton: Awake keeps the first instance and destroys the GameObject of any later one.
/// </summary>
public class MenuManager_FieldTripsVTT : MonoBehaviour
{
    private static MenuManager_FieldTripsVTT instance;
    /// <summary>
    /// Assigned in Awake, so it stays null for callers that run before the first instance's Awake.
    /// </summary>
    public static MenuManager_FieldTripsVTT Instance
    {
        get { return instance; }
    }

    [Header("Manager Refs")]
    public VideoDatabaseManagerVTT videoDatabaseManager;
    public VideoManagerVTT videoManager;
    public MyTripsManager tripsManager;
    public MyTripsManager tripsManagerOffline;
    public VXRLGTTImages Images;

    [Header("Misc Refs")]
    public GameObject loadScreen;

    [Header("Language Refs")]
    public TMP_Dropdown languageDropdown;
    public TMP_Dropdown languageDropdownOffline;
    public TMP_Dropdown languageDropdownNoData;

    /// <summary>
    /// When true, StartMenuGeneration builds no rows and UpdateLanguageUI localizes the offline
    /// labels instead of the menu.
    /// </summary>
    [HideInInspector]
    public bool offlineMode;
    /// <summary>
    /// UpdateLanguageUI checks this ahead of the online branch; with noData true the no-data labels
    /// are localized whether or not offlineMode is set.
    /// </summary>
    [HideInInspector]
    public bool noData;

    [Header("Message Refs")]
    public GameObject offlineNeedConnectionObj;
    public GameObject noDataNeedConnectionObj;
    public TextMeshProUGUI offlineNeedConnectionMsg;
    public TextMeshProUGUI noDataNeedConnectionMsg;
    public TextMeshProUGUI noDataMsg;

    [Header("Label Refs")]
    public TextMeshProUGUI offlineModeLabel;
    public TextMeshProUGUI offlineModeLabelNoData;

    [Header("Prefabs")]
    public GameObject rowPrefab;
    public GameObject thumbnailPrefab;

    /// <summary>
    /// Holds one of the six names that UpdateLanguage assigns. Every lookup compares against these
    /// exact strings: any other value gives English video titles and empty row titles.
    /// </summary>
    public string Language = "English";

    /// <summary>
    /// Returns the browser whose ScrollRect GameObject is active, testing tdBrowser before
    /// jsBrowser and defaulting to gtBrowser. If several are active the test order decides (td and
    /// js both active gives tdBrowser), and if none is active it returns gtBrowser.
    /// </summary>
    public GlobalTravelerBrowser CurrentBrowser
    {
        get
        {
            if (tdBrowser.scrollRect.gameObject.activeSelf) return tdBrowser;
            if (jsBrowser.scrollRect.gameObject.activeSelf) return jsBrowser;
            return gtBrowser;
        }
    }

    [System.Serializable]
    public class GlobalTravelerBrowser
    {
        public VideoDatabaseManagerVTT.GTTBrowser browserCode;
        public TopBanner topBannerReferences;
        public ScrollRect scrollRect;
        public RectTransform content;
        public ScrollVisibilityManager scrollVisibilityManager;

        public float rowSpacing = 420;
        /// <summary>
        /// Vertical offset of the first row. GenerateMenu places the featured row at -startY, and
        /// AddRow adds 420 per existing row before negating.
        /// </summary>
        public float startY = -320;

        /// <summary>
        /// Subtracted from a row's thumbnail count to set mover.length; for example, 10 thumbnails
        /// with 4 visible gives 6.
        /// </summary>
        public int numOfThumbnailsVisible = 4;

        [System.Serializable]
        public class TopBanner
        {
            public VideoThumbnailVTT thumbnailRef;
            public TextMeshProUGUI topBannerTitle;
            public TextMeshProUGUI topBannerTitleArabic;
            /// <summary>
            /// Overwritten for each matching "Top Banner" video during PopulateSubjectLists, so the
            /// last tagged video in database order wins.
            /// </summary>
            [NaughtyAttributes.ReadOnly]
            [NaughtyAttributes.AllowNesting]
            public VideoVTT topBannerInfo;

            /// <summary>
            /// Extra content height that AddRow adds on top of the row heights.
            /// </summary>
            public float topBannerSize = 200;
        }
    }

    public GlobalTravelerBrowser gtBrowser;
    public GlobalTravelerBrowser jsBrowser;
    public GlobalTravelerBrowser tdBrowser;

    /// <summary>
    /// Both lists accumulate across all three browsers and every GenerateMenu call and are never
    /// cleared in this class, so UpdateLanguageUI retitles everything spawned so far.
    /// </summary>
    private List<VideoThumbnailVTT> allVideoThumbnails;
    private List<MenuRow> allMenuRows;

    /// <summary>
    /// Raw text of the stored credentials file, kept after StartMenuGeneration splits it into
    /// lines.
    /// </summary>
    private string credentials;

    /// <summary>
    /// Creates the shared lists as well as setting up the singleton. This also runs on a duplicate
    /// being destroyed, because Unity defers Destroy to the end of the frame.
    /// </summary>
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

        allVideoThumbnails = new List<VideoThumbnailVTT>();
        allMenuRows = new List<MenuRow>();
    }

    /// <summary>
    /// Maps a dropdown index to a language name, saves it and relabels the UI. Indices outside 0–5
    /// leave Language unchanged but still save and refresh it. The index order must match
    /// UpdateLanguageFromPlayerPrefs, which maps the names back to the same indices.
    /// </summary>
    public void UpdateLanguage(int index)
    {
        switch (index)
        {
            case 0: Language = "English"; break;
            case 1: Language = "Arabic"; break;
            case 2: Language = "German"; break;
            case 3: Language = "Spanish"; break;
            case 4: Language = "French"; break;
            case 5: Language = "Italian"; break;
        }

        // Persisted so that UpdateLanguageFromPlayerPrefs can restore the dropdown selections
        // after each menu build.
        PlayerPrefs.SetString("Language", Language);

        UpdateLanguageUI();
    }

    /// <summary>
    /// Tries the login paths in priority order: a stored credentials file, then an unexpired
    /// expirationDate in PlayerPrefs, then nothing. Offline mode never calls AttemptLogin. It shows
    /// the connect message unless a still-valid expiration date lets the cached user name be shown.
    /// Menu building runs afterwards whichever path was taken, but only when online.
    /// </summary>
    public void StartMenuGeneration()
    {
        DebugLogAdditionalInfo.AddAdditionalInfo("Starting Menu Generation", "GlobalTraveler");


        // persistentDataPath is the per-user writable folder Unity provides on each platform.
        string filePath = Path.Combine(Application.persistentDataPath, "credentials.dat");

        if (File.Exists(filePath))
        {
            if (!offlineMode)
            {
                credentials = File.ReadAllText(filePath);
                // Split on '\n' only. The first line becomes AttemptLogin's first argument and the
                // second line its second.
                string[] credentialsArray = credentials.Split('\n');

                LoginManager.Instance.AttemptLogin(credentialsArray[0], credentialsArray[1]);
            }
            else
            {
                ShowConnectWifiMessage();
            }
        }
        else if (PlayerPrefs.HasKey("expirationDate"))
        {
            // A cached, unexpired date hides the login canvas and shows the user-info canvas
            // without any AttemptLogin call.
            if (CheckSubscriptionValidity(PlayerPrefs.GetString("expirationDate")))
            {
                LoginManager.Instance.loginCanvas.SetActive(false);

                if (!offlineMode)
                {
                    // Online, the user-info canvas appears only when a user name was cached;
                    // otherwise the login canvas stays hidden with nothing shown in its place
                    // here.
                    if (PlayerPrefs.HasKey("userName"))
                    {
                        LoginManager.Instance.loginCanvas.SetActive(false);
                        LoginManager.Instance.userInfoCanvas.SetActive(true);
                        LoginManager.Instance.usernameText.text = PlayerPrefs.GetString("userName");
                    }
                }
                else
                {
                    LoginManager.Instance.loginCanvas.SetActive(false);
                    LoginManager.Instance.userInfoCanvas.SetActive(true);
                    LoginManager.Instance.usernameText.text = PlayerPrefs.GetString("userName");
                    // The offline path also hides the logout button, which the online path leaves
                    // as it is.
                    LoginManager.Instance.logoutButton.SetActive(false);
                }
            }
            else if (offlineMode)
            {
                ShowConnectWifiMessage();
            }
        }
        else if (offlineMode)
        {
            ShowConnectWifiMessage();
        }

        // All three browsers are built from the same full database. Each build ends in
        // FetchBannerImage, which starts its own DisableLoadScreen coroutine.
        if (!offlineMode)
        {
            PopulateSubjectLists(ref gtBrowser);
            PopulateSubjectLists(ref jsBrowser);
            PopulateSubjectLists(ref tdBrowser);
        }
    }

    /// <summary>
    /// Groups this browser's videos by subjectCode into parallel lists, where subjectVideosList[i]
    /// holds the videos of subjectCodesList[i] in order of first appearance. For example, videos
    /// with subject codes 3, 1, 3 give codes [3, 1] and lists [[v1, v3], [v2]]. It also collects
    /// "Featured" videos and sets the banner from "Top Banner" videos, so one video can appear in
    /// its subject row, the featured row and the banner at once.
    /// </summary>
    private void PopulateSubjectLists(ref GlobalTravelerBrowser browser)
    {
        DebugLogAdditionalInfo.AddAdditionalInfo($"PopulateSubjectLists for {browser.browserCode}", "GlobalTraveler");

        List<int> subjectCodesList = new List<int>();
        List<List<VideoVTT>> subjectVideosList = new List<List<VideoVTT>>();
        List<VideoVTT> featuredVideos = new List<VideoVTT>();

        foreach (VideoVTT video in videoDatabaseManager.fullVideoDatabase.videos)
        {
            // The enum browserCode is cast to int to match the integer code stored on each video.
            if (video.browserCode == (int)browser.browserCode)
            {
                if (subjectCodesList.Contains(video.subjectCode))
                {
                    subjectVideosList[subjectCodesList.IndexOf(video.subjectCode)].Add(video);
                }
                else
                {
                    subjectCodesList.Add(video.subjectCode);
                    subjectVideosList.Add(new List<VideoVTT>());
                    subjectVideosList[subjectCodesList.IndexOf(video.subjectCode)].Add(video);
                }

                // Only one of the Arabic and regular title objects is left active, chosen by
                // Language at build time. UpdateLanguageUI repeats the same swap when the language
                // changes.
                if (video.tags.Contains("Top Banner"))
                {
                    if (Language == "Arabic")
                    {
                        browser.topBannerReferences.topBannerTitleArabic.text = GetCurrentLanguageVideoTitle(video.id);
                        browser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(true);
                        browser.topBannerReferences.topBannerTitle.gameObject.SetActive(false);
                    }
                    else
                    {
                        browser.topBannerReferences.topBannerTitle.text = GetCurrentLanguageVideoTitle(video.id);
                        browser.topBannerReferences.topBannerTitle.gameObject.SetActive(true);
                        browser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(false);
                    }

                    browser.topBannerReferences.topBannerInfo = video;
                }

                if (video.tags.Contains("Featured"))
                {
                    featuredVideos.Add(video);
                }
            }
        }

        GenerateMenu(subjectCodesList, subjectVideosList, featuredVideos, ref browser);
    }

    /// <summary>
    /// Lays out one browser in a fixed order: a featured row with an empty title and subjectCode
    /// 100 holding featuredVideos, then one row per subject via AddRow. It then scrolls to the top,
    /// syncs the dropdowns from saved prefs and loads the banner image. The local menuRows list
    /// tracks only this browser, and its Count drives each AddRow's vertical position.
    /// </summary>
    private void GenerateMenu(List<int> subjectCodesList, List<List<VideoVTT>> subjectVideosList, List<VideoVTT> featuredVideos, ref GlobalTravelerBrowser browser)
    {
        DebugLogAdditionalInfo.AddAdditionalInfo($"GenerateMenu for {browser.browserCode}", "GlobalTraveler");

        List<VideoThumbnailVTT> videoThumbnails = new List<VideoThumbnailVTT>();
        List<MenuRow> menuRows = new List<MenuRow>();

        // Content height starts at one row of 420; AddRow resets it as each row is added.
        browser.content.sizeDelta = new Vector2(0, 420);

        float startingY = browser.startY;
        // startY is negated, so the default -320 puts the featured row at y = 320. SetParent with
        // false keeps this as the local position under content.
        Vector3 pos = new Vector3(0, -startingY, 0);
        GameObject row = Instantiate(rowPrefab, pos, Quaternion.Euler(Vector3.zero));
        row.transform.SetParent(browser.content, false);

        MenuRow rowScript = row.GetComponent<MenuRow>();

        rowScript.rowTitle.text = "";
        // 100 marks the featured row and is not among the codes 1–12 that
        // GetSpecificLanguageRowTitle maps.
        rowScript.subjectCode = 100;

        menuRows.Add(rowScript);
        allMenuRows.Add(rowScript);

        int spawnedThumbnails = 0;
        // GEN THUMBNAILS
        foreach (VideoVTT video in featuredVideos)
        {
            GameObject thumbnail = Instantiate(thumbnailPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
            thumbnail.transform.SetParent(rowScript.horizontalGroup, false);

            VideoThumbnailVTT thumbScript = thumbnail.GetComponent<VideoThumbnailVTT>();

            thumbScript.video = video;
            thumbScript.SetVisibilityManager(browser.scrollVisibilityManager);
            thumbScript.SetThumbnail();

            videoThumbnails.Add(thumbScript);
            allVideoThumbnails.Add(thumbScript);

            spawnedThumbnails++;
        }

        // For example, 6 featured videos with 4 visible give a mover length of 2.
        rowScript.mover.length = spawnedThumbnails - browser.numOfThumbnailsVisible;

        // GEN ROWS
        foreach (int subjectCode in subjectCodesList)
        {
            AddRow(subjectCode, subjectCodesList.IndexOf(subjectCode), subjectVideosList, ref browser, ref videoThumbnails, ref menuRows);
        }

        // A normalized value of 1 is the top of a vertical ScrollRect.
        browser.scrollRect.verticalNormalizedPosition = 1;

        UpdateLanguageFromPlayerPrefs();

        // The enum is cast to int to select which browser's banner FetchBannerImage fills.
        FetchBannerImage((int)browser.browserCode);
    }

    /// <summary>
    /// Hides loadScreen after a one-second wait, measured in scaled time by WaitForSeconds.
    /// </summary>
    private IEnumerator DisableLoadScreen()
    {
        yield return new WaitForSeconds(1.0f);
        loadScreen.SetActive(false);
    }

    /// <summary>
    /// Appends a subject row below this browser's existing rows. With n rows already in menuRows,
    /// the row sits at y = -(n*420 + startY) and the content height becomes (n+1)*420 +
    /// topBannerSize. For the first subject row (n = 1) with the defaults, that is y = -(420 - 320)
    /// = -100 and a height of 840 + 200 = 1040.
    /// </summary>
    private void AddRow(int subject, int index, List<List<VideoVTT>> subjectVideosList, ref GlobalTravelerBrowser browser, ref List<VideoThumbnailVTT> videoThumbnails, ref List<MenuRow> menuRows)
    {
        browser.content.sizeDelta = new Vector2(0, (menuRows.Count + 1) * 420 + browser.topBannerReferences.topBannerSize);
        float startingY = (menuRows.Count * 420) + browser.startY;
        Vector3 pos = new Vector3(0, -startingY, 0);
        GameObject row = Instantiate(rowPrefab, pos, Quaternion.Euler(Vector3.zero));
        row.transform.SetParent(browser.content, false);

        MenuRow rowScript = row.GetComponent<MenuRow>();

        // Set from the current Language at build time; UpdateLanguageUI later calls
        // UpdateTitleLanguage on every row in allMenuRows.
        rowScript.rowTitle.text = GetCurrentLanguageRowTitle(subject);
        rowScript.subjectCode = subject;

        menuRows.Add(rowScript);
        allMenuRows.Add(rowScript);

        int spawnedThumbnails = 0;
        // GEN THUMBNAILS
        foreach (VideoVTT video in subjectVideosList[index])
        {
            GameObject thumbnail = Instantiate(thumbnailPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
            thumbnail.transform.SetParent(rowScript.horizontalGroup, false);

            VideoThumbnailVTT thumbScript = thumbnail.GetComponent<VideoThumbnailVTT>();

            thumbScript.video = video;
            thumbScript.SetVisibilityManager(browser.scrollVisibilityManager);
            thumbScript.SetThumbnail();

            videoThumbnails.Add(thumbScript);
            allVideoThumbnails.Add(thumbScript);

            spawnedThumbnails++;
        }

        rowScript.mover.length = spawnedThumbnails - browser.numOfThumbnailsVisible;
    }

    /// <summary>
    /// Maps browser code 0, 1 or 2 to gtBrowser, jsBrowser or tdBrowser, and gives that browser's
    /// banner thumbnail its banner video id. It then starts the load-screen timer; any other code
    /// skips the image but still starts the timer.
    /// </summary>
    private void FetchBannerImage(int browserCode)
    {
        string id = browserCode switch
        {
            0 => gtBrowser.topBannerReferences.topBannerInfo.id,
            1 => jsBrowser.topBannerReferences.topBannerInfo.id,
            2 => tdBrowser.topBannerReferences.topBannerInfo.id,
            _ => ""
        };

        switch (browserCode)
        {
            case 0:
                gtBrowser.topBannerReferences.thumbnailRef.ForceThumbnailImage(browserCode, id);
                break;
            case 1:
                jsBrowser.topBannerReferences.thumbnailRef.ForceThumbnailImage(browserCode, id);
                break;
            case 2:
                tdBrowser.topBannerReferences.thumbnailRef.ForceThumbnailImage(browserCode, id);
                break;
        }

        StartCoroutine(DisableLoadScreen());
    }

    /// <summary>
    /// Fills the shared description page from the banner of whichever browser CurrentBrowser picks
    /// at call time. The title and description are in the current language, the 2D flag comes from
    /// the "2D" tag, and the image is the banner thumbnail's texture.
    /// </summary>
    public void OpenBannerVideoDescription()
    {
        VideoDescriptionPage.Instance.SetPageInfo(
            GetCurrentLanguageVideoTitle(CurrentBrowser.topBannerReferences.topBannerInfo.id),
            GetCurrentLanguageVideoDescription(CurrentBrowser.topBannerReferences.topBannerInfo.id),
            CurrentBrowser.topBannerReferences.topBannerInfo.runTime,
            CurrentBrowser.topBannerReferences.topBannerInfo.id,
            CurrentBrowser.topBannerReferences.topBannerInfo.tags.Contains("2D"),
            CurrentBrowser.topBannerReferences.topBannerInfo.browserCode,
            true,
            CurrentBrowser.topBannerReferences.thumbnailRef.thumbnail.texture);
    }

    /// <summary>
    /// Plays the banner video of the active browser, passing whether it is tagged "2D" and its
    /// browser code.
    /// </summary>
    public void PlayBannerVideo()
    {
        videoManager.PlayVideo(CurrentBrowser.topBannerReferences.topBannerInfo.id, CurrentBrowser.topBannerReferences.topBannerInfo.tags.Contains("2D"), (int)CurrentBrowser.topBannerReferences.topBannerInfo.browserCode, false);
    }

    /// <summary>
    /// Uses the Language field as the language argument.
    /// </summary>
    public string GetCurrentLanguageVideoTitle(string id)
    {
        return GetSpecificLanguageVideoTitle(id, Language);
    }

    /// <summary>
    /// Returns the title of the first video with this id in the given language. It returns an empty
    /// string when the id is null or empty or no video matches, and gives the English title for an
    /// unrecognized language name. A stored title of "." counts as untranslated and is replaced by
    /// enTitle; for example, deTitle "." with German returns enTitle.
    /// </summary>
    public string GetSpecificLanguageVideoTitle(string id, string language)
    {
        VideoVTT videoInfo = videoDatabaseManager.fullVideoDatabase.videos.Find(x => x.id == id);

        if (string.IsNullOrEmpty(id) || videoInfo == null)
        {
            return "";
        }

        string returnValue = language switch
        {
            "English" => videoInfo.enTitle,
            "Arabic" => videoInfo.arTitle,
            "German" => videoInfo.deTitle,
            "Spanish" => videoInfo.esTitle,
            "French" => videoInfo.frTitle,
            "Italian" => videoInfo.itTitle,
            _ => videoInfo.enTitle
        };

        return returnValue == "." ? videoInfo.enTitle : returnValue;
    }

    public string GetCurrentLanguageVideoDescription(string id)
    {
        return GetSpecificLanguageVideoDescription(id, Language);
    }

    /// <summary>
    /// Uses the same id lookup, empty-result rule and "." fallback to English as the title version,
    /// but over the description fields.
    /// </summary>
    public string GetSpecificLanguageVideoDescription(string id, string language)
    {
        VideoVTT videoInfo = videoDatabaseManager.fullVideoDatabase.videos.Find(x => x.id == id);

        if (string.IsNullOrEmpty(id) || videoInfo == null)
        {
            return "";
        }

        string returnValue = language switch
        {
            "English" => videoInfo.enDescription,
            "Arabic" => videoInfo.arDescription,
            "German" => videoInfo.deDescription,
            "Spanish" => videoInfo.esDescription,
            "French" => videoInfo.frDescription,
            "Italian" => videoInfo.itDescription,
            _ => videoInfo.enDescription
        };

        return returnValue == "." ? videoInfo.enDescription : returnValue;
    }

    /// <summary>
    /// Uses the Language field as the language argument.
    /// </summary>
    public string GetCurrentLanguageRowTitle(int subjectCode)
    {
        return GetSpecificLanguageRowTitle(subjectCode, Language);
    }

    /// <summary>
    /// Hard-coded subject names for codes 1–12 in the six supported languages. Unlike the video
    /// lookups, this does not fall back to English: any other code, including the featured row's
    /// 100, or any other language name gives an empty string.
    /// </summary>
    public string GetSpecificLanguageRowTitle(int subjectCode, string language)
    {
        return subjectCode switch
        {
            1 => language switch
            {
                "English" => "Physical Sciences",
                "Arabic" => "العلوم الفيزيائية",
                "German" => "Naturwissenschaften",
                "Spanish" => "Ciencias Físicas",
                "French" => "Sciences physiques",
                "Italian" => "Scienze fisiche",
                _ => ""
            },
            2 => language switch
            {
                "English" => "Life Sciences",
                "Arabic" => "العلوم الحياتية",
                "German" => "Lebenswissenschaften",
                "Spanish" => "Ciencias de la vida",
                "French" => "Sciences de la vie",
                "Italian" => "Scienze della vita",
                _ => ""
            },
            3 => language switch
            {
                "English" => "Earth Science",
                "Arabic" => "علوم الأرض",
                "German" => "Geowissenschaften",
                "Spanish" => "Ciencias de la Tierra",
                "French" => "Sciences de la Terre",
                "Italian" => "Scienze della Terra",
                _ => ""
            },
            4 => language switch
            {
                "English" => "History",
                "Arabic" => "تاريخ",
                "German" => "Geschichte",
                "Spanish" => "Historia",
                "French" => "Histoire",
                "Italian" => "Storia",
                _ => ""
            },
            5 => language switch
            {
                "English" => "Engineering & Tech",
                "Arabic" => "الهندسة والتكنولوجيا",
                "German" => "Ingenieurwesen und Technik",
                "Spanish" => "Ingeniería y Tecnología",
                "French" => "Ingénierie et Technologie",
                "Italian" => "Ingegneria e Tecnologia",
                _ => ""
            },
            6 => language switch
            {
                "English" => "Health Sciences",
                "Arabic" => "علوم الصحة",
                "German" => "Gesundheitswissenschaften",
                "Spanish" => "Ciencias de la Salud",
                "French" => "Sciences de la Santé",
                "Italian" => "Scienze della Salute",
                _ => ""
            },
            7 => language switch
            {
                "English" => "Language Arts",
                "Arabic" => "فنون اللغة",
                "German" => "Sprachwissenschaften",
                "Spanish" => "Artes del lenguaje",
                "French" => "Arts du langage",
                "Italian" => "Arti linguistiche",
                _ => ""
            },
            8 => language switch
            {
                "English" => "Arts & Culture",
                "Arabic" => "الفنون والثقافة",
                "German" => "Kunst und Kultur",
                "Spanish" => "Arte y Cultura",
                "French" => "Arts et culture",
                "Italian" => "Arti e cultura",
                _ => ""
            },
            9 => language switch
            {
                "English" => "Math",
                "Arabic" => "رياضيات",
                "German" => "Mathematik",
                "Spanish" => "Matemáticas",
                "French" => "Mathématiques",
                "Italian" => "Matematica",
                _ => ""
            },
            10 => language switch
            {
                "English" => "Decor",
                "Arabic" => "ديكور",
                "German" => "Dekor",
                "Spanish" => "Decoración",
                "French" => "Décoration",
                "Italian" => "Decorazione",
                _ => ""
            },
            11 => language switch
            {
                "English" => "CYSAVO",
                "Arabic" => "التعليم المهني والتقني",
                "German" => "Berufliche und technische Bildung",
                "Spanish" => "Educación Profesional y Técnica",
                "French" => "Éducation professionnelle et technique",
                "Italian" => "Istruzione tecnico-professionale",
                _ => ""
            },
            12 => language switch
            {
                "English" => "STEM",
                "Arabic" => "العلوم والتكنولوجيا والهندسة والرياضيات",
                "German" => "MINT (Mathematik, Informatik, Naturwissenschaften, Technik)",
                "Spanish" => "Ciencia, Tecnología, Ingeniería y Matemáticas",
                "French" => "STIM (Sciences, Technologie, Ingénierie et Mathématiques)",
                "Italian" => "Scienze, Tecnologia, Ingegneria e Matematica",
                _ => ""
            },
            _ => ""
        };
    }

    /// <summary>
    /// Reverses UpdateLanguage by selecting the index of the saved language name in all three
    /// dropdowns. It does nothing when no key is saved or the name is unrecognized, and it does not
    /// itself set the Language field.
    /// </summary>
    public void UpdateLanguageFromPlayerPrefs()
    {
        if (PlayerPrefs.HasKey("Language"))
        {
            switch (PlayerPrefs.GetString("Language"))
            {
                case "English":
                    languageDropdown.value = 0;
                    languageDropdownOffline.value = 0;
                    languageDropdownNoData.value = 0;
                    break;

                case "Arabic":
                    languageDropdown.value = 1;
                    languageDropdownOffline.value = 1;
                    languageDropdownNoData.value = 1;
                    break;

                case "German":
                    languageDropdown.value = 2;
                    languageDropdownOffline.value = 2;
                    languageDropdownNoData.value = 2;
                    break;

                case "Spanish":
                    languageDropdown.value = 3;
                    languageDropdownOffline.value = 3;
                    languageDropdownNoData.value = 3;
                    break;

                case "French":
                    languageDropdown.value = 4;
                    languageDropdownOffline.value = 4;
                    languageDropdownNoData.value = 4;
                    break;

                case "Italian":
                    languageDropdown.value = 5;
                    languageDropdownOffline.value = 5;
                    languageDropdownNoData.value = 5;
                    break;
            }
        }
    }

    public void UpdateLanguageUI()
    {
        // Only the screen for the current mode is relabeled: offline with data, no data (checked
        // next, so it wins whenever noData is set), or online.
        if (offlineMode && !noData)
        {
            // Hands the language to the offline trips manager before setting this screen's own
            // labels.
            tripsManagerOffline.UpdateLanguageUI(Language);

            switch (Language)
            {
                case "English":
                    offlineModeLabel.text = "Offline Mode";
                    offlineNeedConnectionMsg.text = "Login required. Please connect to WiFi.";
                    break;

                case "Arabic":
                    offlineModeLabel.text = "وضع عدم الاتصال";
                    offlineNeedConnectionMsg.text = "الدخول مطلوب. يُرجى الاتصال بشبكة الواي فاي.";
                    break;

                case "German":
                    offlineModeLabel.text = "Offline-Modus";
                    offlineNeedConnectionMsg.text = "Anmeldung erforderlich. Bitte verbinden Sie sich mit dem WLAN.";
                    break;

                case "Spanish":
                    offlineModeLabel.text = "Modo sin conexión";
                    offlineNeedConnectionMsg.text = "Inicio de sesión requerido. Por favor, conéctese a WiFi.";
                    break;

                case "French":
                    offlineModeLabel.text = "Mode hors ligne";
                    offlineNeedConnectionMsg.text = "Connexion requise. Veuillez vous connecter au WiFi.";
                    break;

                case "Italian":
                    offlineModeLabel.text = "Modalità offline";
                    offlineNeedConnectionMsg.text = "Accesso richiesto. Per favore connettiti al WiFi.";
                    break;

                // Any language outside the six gets the English text.
                default:
                    offlineModeLabel.text = "Offline Mode";
                    offlineNeedConnectionMsg.text = "Login required. Please connect to WiFi.";
                    break;
            }
        }
        else if (noData)
        {
            switch (Language)
            {
                case "English":
                    offlineModeLabelNoData.text = "Offline Mode";
                    noDataMsg.text = "No local data found. Please connect to WiFi to download field trips for offline use.";
                    noDataNeedConnectionMsg.text = "Login required. Please connect to WiFi.";
                    break;

                case "Arabic":
                    offlineModeLabelNoData.text = "وضع عدم الاتصال";
                    noDataMsg.text = "لا توجد بيانات محلية. يُرجى الاتصال بالواي فاي لتنزيل رحلات ميدانية للاستخدام دون اتصال.";
                    noDataNeedConnectionMsg.text = "الدخول مطلوب. يُرجى الاتصال بشبكة الواي فاي.";
                    break;

                case "German":
                    offlineModeLabelNoData.text = "Offline-Modus";
                    noDataMsg.text = "Keine lokalen Daten gefunden. Bitte verbinden Sie sich mit WLAN, um Exkursionen für die Offline-Nutzung herunterzuladen.";
                    noDataNeedConnectionMsg.text = "Anmeldung erforderlich. Bitte verbinden Sie sich mit dem WLAN.";
                    break;

                case "Spanish":
                    offlineModeLabelNoData.text = "Modo sin conexión";
                    noDataMsg.text = "No se encontraron datos locales. Por favor, conéctese a WiFi para descargar excursiones para su uso sin conexión.";
                    noDataNeedConnectionMsg.text = "Inicio de sesión requerido. Por favor, conéctese a WiFi.";
                    break;

                case "French":
                    offlineModeLabelNoData.text = "Mode hors ligne";
                    noDataMsg.text = "Aucune donnée locale trouvée. Veuillez vous connecter au WiFi pour télécharger des sorties scolaires en vue d'une utilisation hors ligne.";
                    noDataNeedConnectionMsg.text = "Connexion requise. Veuillez vous connecter au WiFi.";
                    break;

                case "Italian":
                    offlineModeLabelNoData.text = "Modalità offline";
                    noDataMsg.text = "Nessun dato locale trovato. Per favore connettiti al WiFi per scaricare le gite per l’uso offline.";
                    noDataNeedConnectionMsg.text = "Accesso richiesto. Per favore connettiti al WiFi.";
                    break;

                // Any language outside the six gets the English text.
                default:
                    offlineModeLabelNoData.text = "Offline Mode";
                    noDataMsg.text = "No local data found. Please connect to wifi to download field trips for offline use.";
                    noDataNeedConnectionMsg.text = "Login required. Please connect to WiFi.";
                    break;
            }
        }
        else
        {
            // The online branch retitles the trips manager, every tracked thumbnail and row across
            // all three browsers, and the three banners.
            tripsManager.UpdateLanguageUI(Language);

            foreach (VideoThumbnailVTT thumbs in allVideoThumbnails)
            {
                thumbs.UpdateTitleLanguage();
            }

            foreach (MenuRow rows in allMenuRows)
            {
                rows.UpdateTitleLanguage();
            }

            // Each banner shows only its Arabic or its regular title object, with the title looked
            // up again from the banner's stored video id.
            if (Language == "Arabic")
            {
                gtBrowser.topBannerReferences.topBannerTitleArabic.text = GetCurrentLanguageVideoTitle(gtBrowser.topBannerReferences.topBannerInfo.id);
                gtBrowser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(true);
                gtBrowser.topBannerReferences.topBannerTitle.gameObject.SetActive(false);

                jsBrowser.topBannerReferences.topBannerTitleArabic.text = GetCurrentLanguageVideoTitle(jsBrowser.topBannerReferences.topBannerInfo.id);
                jsBrowser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(true);
                jsBrowser.topBannerReferences.topBannerTitle.gameObject.SetActive(false);

                tdBrowser.topBannerReferences.topBannerTitleArabic.text = GetCurrentLanguageVideoTitle(tdBrowser.topBannerReferences.topBannerInfo.id);
                tdBrowser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(true);
                tdBrowser.topBannerReferences.topBannerTitle.gameObject.SetActive(false);
            }
            else
            {
                gtBrowser.topBannerReferences.topBannerTitle.text = GetCurrentLanguageVideoTitle(gtBrowser.topBannerReferences.topBannerInfo.id);
                gtBrowser.topBannerReferences.topBannerTitle.gameObject.SetActive(true);
                gtBrowser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(false);

                jsBrowser.topBannerReferences.topBannerTitle.text = GetCurrentLanguageVideoTitle(jsBrowser.topBannerReferences.topBannerInfo.id);
                jsBrowser.topBannerReferences.topBannerTitle.gameObject.SetActive(true);
                jsBrowser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(false);

                tdBrowser.topBannerReferences.topBannerTitle.text = GetCurrentLanguageVideoTitle(tdBrowser.topBannerReferences.topBannerInfo.id);
                tdBrowser.topBannerReferences.topBannerTitle.gameObject.SetActive(true);
                tdBrowser.topBannerReferences.topBannerTitleArabic.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Turns on both the offline and the no-data connection messages and hides the login canvas.
    /// </summary>
    private void ShowConnectWifiMessage()
    {
        noDataNeedConnectionObj.SetActive(true);
        offlineNeedConnectionObj.SetActive(true);

        LoginManager.Instance.loginCanvas.SetActive(false);
    }

    /// <summary>
    /// Returns true while the current UTC time is at or before the parsed expiration date, so the
    /// exact moment of expiry still counts as valid. DateTime.Parse uses the current culture and
    /// throws FormatException on an unparseable string. DateTime.Compare looks only at tick values,
    /// so the parsed date is compared with the UTC reading as it stands.
    /// </summary>
    private bool CheckSubscriptionValidity(string expirationDate)
    {
        DateTime dt = System.DateTime.Now;
        System.DateTime utcTime = dt.ToUniversalTime();

        // Both comparisons parse the string separately; the first covers dates still in the future
        // and the second covers an exact match.
        if (DateTime.Compare(utcTime, DateTime.Parse(expirationDate)) < 0)
        {
            return true;
        }
        else if (DateTime.Compare(utcTime, DateTime.Parse(expirationDate)) == 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void QuitApp()
    {
    }
}
