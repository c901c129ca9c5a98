/*
 * Checks at startup whether a newer build is published. If one is, it downloads and launches an
 * installer and quits; otherwise it loads the starting scene. Start resolves the version and the
 * save path under the user's application-data folder, then CheckAndCompare fetches remote settings
 * as JSON and compares versions. The download coroutine shows progress, writes the bytes to
 * savePath and hands off to RunExecutable. Failure paths expose retry, website, offline and manual
 * file-pick buttons. Every status message goes through SetText and CloseCurrentTexts, which track
 * the labels on screen.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using TMPro;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using BrabeMex.Startup;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class VXRLAutoUpdater : MonoBehaviour
{
    public RemoteSettings remoteSettings;
    
    
    
    public bool testVersion;
    
    [ConditionalHide("testVersion")]
    public String currentVersion;

    public string url;
    public string webUrl;
    public string savePath;
    string filePath;

    public TextMeshPro checkUpdatesText;
    public TextMeshPro updateFailedText;
    public TextMeshPro newVersionText;
    public TextMeshPro downloadingText;
    public TextMeshPro cantAutoUpdateText;
    public TextMeshPro downloadFailedText;
    public TextMeshPro retryDownloadText;
    public TextMeshPro openWebsiteText;
    public TextMeshPro installNotFoundText;
    public TextMeshPro readyToInstallText;
    public TextMeshPro upToDateText;
    public TextMeshPro offlineText;

    public TextMeshProUGUI currentVersionText;
    
    /// <summary>
    /// These are the labels activated through SetText since the last CloseCurrentTexts, which hides
    /// them all at once.
    /// </summary>
    List<TextMeshPro> currentTexts;

    public GameObject offlineRetryButtons;

    public UnityEngine.UI.Button retryCheckButton;
    public UnityEngine.UI.Button retryDownloadButton;
    public UnityEngine.UI.Button openWebsiteButton;
    public UnityEngine.UI.Button openFileButton;
    public UnityEngine.UI.Slider downloadBar;

    /// <summary>
    /// Set after the first failed check. The first failure offers a single retry, and every later
    /// one shows the offline-or-retry buttons instead.
    /// </summary>
    bool alreadyFailedOnce = false;

    void Start()
    {
        currentTexts = new List<TextMeshPro> { checkUpdatesText };

        if (!testVersion)
        {
            currentVersion = Application.version;
        }

        currentVersionText.text = "v" + currentVersion;
        // The inspector value is made relative to the user's application-data folder. filePath
        // starts equal to it and changes only when a file is picked by hand.
        savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), savePath);
        filePath = savePath;

        CheckAndCompare();
    }

    public async void CheckAndCompare()
    {
        retryCheckButton.gameObject.SetActive(false);
        offlineRetryButtons.SetActive(false);

        CloseCurrentTexts();
        SetText(checkUpdatesText);
        
        // GetNewVersion fills remoteSettings as a side effect, and the comparison below reads it.
        if (await GetNewVersion())
        {
            // An update is needed only when VXRLReload.VersionCheck returns -1 for the remote main
            // version against the current one.
            var needsUpdate = VXRLReload.VersionCheck(remoteSettings.settings.vxrl_main_version, currentVersion) == -1;
            var mustForceUpdate = VXRLRuntimeSettings.Instance.ForceCorrectVersion;
            // The download starts only when ForceCorrectVersion is off. When it is on, or no
            // update is needed, the starting scene loads.
            if (!mustForceUpdate && needsUpdate)
            {
                CloseCurrentTexts();
                SetText(newVersionText);
                VXRLTranslationHandler.TranslateImmediate(newVersionText, "vxrlautoupdate_new_version",remoteSettings.settings.vxrl_main_version);

                // newVersionText stays visible because SetText adds a label without hiding the
                // others.
                SetText(downloadingText);
                StartCoroutine(DownloadFile());
            }
            else
            {
                CloseCurrentTexts();
                SetText(upToDateText);

                SceneManager.LoadSceneAsync(VXRLJoinState.StartingSceneName);
            }
        }
        else
        {
            StartCoroutine(FailedCheck());
        }
    }

    public IEnumerator FailedCheck()
    {
        yield return new WaitForSeconds(1f);
        
        CloseCurrentTexts();
        SetText(updateFailedText);
        retryCheckButton.gameObject.SetActive(!alreadyFailedOnce);
        offlineRetryButtons.SetActive(alreadyFailedOnce);
        alreadyFailedOnce = true;
    }

    public void RetryDownload()
    {
        retryDownloadButton.gameObject.SetActive(false);
        openWebsiteButton.gameObject.SetActive(false);
        
        CloseCurrentTexts();
        SetText(retryDownloadText);
        StartCoroutine(DownloadFile());
    }

    public void EnterOffline()
    {
        offlineRetryButtons.SetActive(false);
        
        CloseCurrentTexts();
        SetText(offlineText);
        VXRLOfflineLabsSettings.UserSwitchedToOffline = true;
        SceneManager.LoadSceneAsync(VXRLJoinState.StartingSceneName);
    }
    
    public IEnumerator DownloadFile()
    {
        downloadBar.gameObject.SetActive(true);
        using (var www = UnityWebRequest.Get(url))
        {
            www.SendWebRequest();

            while (!www.isDone)
            {
                // Reported progress is divided by 0.9 and clamped, so the bar reads full once 90
                // percent is reported. For example, 0.45 shows as 0.5.
                float realProgress = www.downloadProgress / 0.9f;
                downloadBar.value = Mathf.Clamp01(realProgress);
                yield return null;
            }

            if (www.result != UnityWebRequest.Result.Success)
            {
                yield return new WaitForSeconds(1f);
                downloadBar.gameObject.SetActive(false);
                Debug.LogError("Error downloading file: " + www.error);
                CloseCurrentTexts();
                SetText(downloadFailedText);
                retryDownloadButton.gameObject.SetActive(true);
                openWebsiteButton.gameObject.SetActive(true);
            }
            else
            {
                downloadBar.gameObject.SetActive(false);
                // The bytes are written to disk before RunExecutable looks for them, and this
                // coroutine waits for RunExecutable to finish.
                SaveDownloadedFile(www.downloadHandler.data);
                yield return RunExecutable();
            }
        }
    }

    public void SaveDownloadedFile(byte[] data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(savePath));

        File.WriteAllBytes(savePath, data);
    }

    public IEnumerator RunExecutable()
    {
        retryDownloadButton.gameObject.SetActive(false);
        openWebsiteButton.gameObject.SetActive(false);
        // The file is checked before and again after the five-second notice, and only then
        // started. The application quits right after launching it.
        if (File.Exists(filePath))
        {
            openFileButton.gameObject.SetActive(false);
            CloseCurrentTexts();
            SetText(readyToInstallText);
            yield return new WaitForSeconds(5f);
            if (File.Exists(filePath))
            {
                Process.Start(filePath);
                
                Application.Quit();
            }
            else
            {
                RunFail();
            }
        }
        else
        {
            RunFail();
        }
    }

    /// <summary>
    /// Runs when the expected file is missing. The open-file button lets the user pick an installer
    /// by hand.
    /// </summary>
    public void RunFail()
    {
        Debug.LogError("Executable not found at path: " + filePath);
        CloseCurrentTexts();
        SetText(installNotFoundText);
        openFileButton.gameObject.SetActive(true);
    }

    public async Task<bool> GetNewVersion()
    {
        string url = NorveVikLinks.NexusApiUrlInternal + "/remote-settings?app=brabemex";
        
        UnityWebRequest userRequest = UnityWebRequest.Get(url);
        UnityWebRequestAsyncOperation asyncOperation = userRequest.SendWebRequest();

        // The request is polled once per frame through Awaitable.NextFrameAsync, so the caller's
        // await resumes on a later frame without blocking.
        while (!asyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        // Any non-success result returns false, which sends CheckAndCompare to FailedCheck. On
        // success the JSON response replaces remoteSettings.
        if (userRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error fetching account info: " + userRequest.error);

            return false;
        }
        else
        {
            var json = userRequest.downloadHandler.text;
            remoteSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<RemoteSettings>(json);

            return true;
        }
    }

    public void OpenWebsite()
    {
        CloseCurrentTexts();
        SetText(openWebsiteText);
        Application.OpenURL(webUrl);
    }

    public void OpenInstallationFile()
    {
        System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
        // The dialog opens at the current filePath and lists only .exe files. A confirmed choice
        // replaces filePath, so RunExecutable launches the picked file.
        openFileDialog1.InitialDirectory = filePath;
        openFileDialog1.Filter = "Executable files (*.exe)|*.exe";
        openFileDialog1.FilterIndex = 1;
        openFileDialog1.RestoreDirectory = true;
        if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            filePath = openFileDialog1.FileName;
            Debug.Log("Selected file: " + savePath);

            StartCoroutine(RunExecutable());
        }
    }
    
    /// <summary>
    /// The label is recorded so the next CloseCurrentTexts can hide it.
    /// </summary>
    public void SetText(TextMeshPro text)
    {
        currentTexts.Add(text);
        text.gameObject.SetActive(true);
    }

    public void CloseCurrentTexts()
    {
        foreach (var text in currentTexts)
        {
            text.gameObject.SetActive(false);
        }
        currentTexts.Clear();
    }
}

/// <summary>
/// These classes give the JSON shape of the remote settings response: an object under settings
/// whose dotted keys map to the fields below through JsonProperty.
/// </summary>
[Serializable]
public class RemoteSettings
{
    public Settings settings;
}

[Serializable]
public class Settings
{
    [Newtonsoft.Json.JsonProperty("vxrl.main.version")]
    public string vxrl_main_version;
    [Newtonsoft.Json.JsonProperty("vxrl.dev.version")]
    public string vxrl_dev_version;
}
