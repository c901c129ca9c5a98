using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Collections.Generic;

/// <summary>
/// This class handles the spawnable case information page, including the updating of page with new information.
/// In this case, it is the officers on scene and dispatcher subpages.
/// </summary>
public class CaseInfoPage : MonoBehaviourPun, ISpawnableTabletPage, ILazyTelegram
{
    [SerializeField] private CaseInfoEntry[] caseInfoEntries;

    [Header("Page Subheader")]
    [SerializeField] private Button officersOnSceneButton;
    [SerializeField] private TextMeshProUGUI officersOnSceneLabel;
    [SerializeField] private Button dispatcherButton;
    [SerializeField] private TextMeshProUGUI dispatcherLabel;
    [SerializeField] private Color subHeaderButtonSelectedColor;
    [SerializeField] private Color subHeaderButtonDisabledColor;

    [Header("Pages")]
    [SerializeField] private CaseInfoEntry officersOnSceneEntry;
    [SerializeField] private CaseInfoEntry dispatcherEntry;
    [SerializeField] private GameObject officersOnScenePage;
    [SerializeField] private GameObject dispatchPage;
   
    /// <summary>
    /// Placeholder labels for when pages are empty while the character
    /// waits for officer to arrive, only turned off when the officer reaches the character and passes info.
    /// </summary>
    [SerializeField] private GameObject dispatchEmptyLabelObject;
    [SerializeField] private GameObject onSceneEmptyLabelObject;

    private List<CaseInfoEntry> entriesReadyToShow;
   
    public int caseInfoEntryCount { get => caseInfoEntries.Length; }


    private void Start()
    {
        officersOnSceneButton.onClick.AddListener(OfficersOnSceneButtonClick);
        dispatcherButton.onClick.AddListener(DispatcherButtonClick);
    }

    public void InitializeOnSpawn()
    {
        // Byte indices keep the array small to send; each entry can have at most 256 variations to
        // pick from.
        byte[] randIndicies = new byte[caseInfoEntryCount];

        //iterates through CaseInfoEntries and gets a random chosen index for each
        for (int i = 0; i < caseInfoEntryCount; i++)
        {
            // Random.Range with int bounds excludes the upper bound, so each index falls in 0 to
            // count minus one.
            randIndicies[i] = (byte)Random.Range(0, caseInfoEntries[i].caseInfoEntryVariationCount);
        }

        // Only the spawning client rolls the indices; other clients get them through
        // InitializeAndSetRandomTextInEntries so every player sees the same text.
        InitializeAndSetRandomTextInEntries(randIndicies);
    }
    
    public void ActivateCaseInfoEntry(CaseInfoNotificationType caseInfoNotificationType)
    {
        // The list is created on first use because OnPageOpen can run before any notification
        // arrives.
        if(entriesReadyToShow == null)
        {
            entriesReadyToShow = new List<CaseInfoEntry>();
        }

        switch (caseInfoNotificationType)
        {
            case CaseInfoNotificationType.OfficersOnScene:
                onSceneEmptyLabelObject.SetActive(false);
                entriesReadyToShow.Add(officersOnSceneEntry);
                break;
            case CaseInfoNotificationType.Dispatch:
                dispatchEmptyLabelObject.SetActive(false);
                entriesReadyToShow.Add(dispatcherEntry);
                break;
            default:
                break;
        }

        // Every queued entry is shown now, including those queued earlier, and the list is cleared
        // only when the page opens.
        foreach (CaseInfoEntry caseInfoEntry in entriesReadyToShow)
        {
            caseInfoEntry.gameObject.SetActive(true);
        }
    }

    public void InitializeAndSetRandomTextInEntries(byte[] randIndicies)
    {
        //Initialize entries with random fetched indicies so that it the same across all interfaces different users, including the one
        //spawning the page
        for (int i = 0; i < caseInfoEntryCount; i++)
        {
            caseInfoEntries[i].InitializeAndSetRandomText(randIndicies[i]);
        }
    }

    private void OfficersOnSceneButtonClick()
    {
        SelectSubpageNetworked(CaseInfoNotificationType.OfficersOnScene);
    }

    private void DispatcherButtonClick()
    {
        SelectSubpageNetworked(CaseInfoNotificationType.Dispatch);
    }

    private void SelectSubpageNetworked(CaseInfoNotificationType pageType)
    {
        this.photonView.SendTelegram("SelectSubpage", RpcTarget.All, pageType);
    }

    private void SelectSubpage(CaseInfoNotificationType pageType)
    {
        switch (pageType)
        {
            case CaseInfoNotificationType.OfficersOnScene:
                SelectOfficersOnSceneSubpage();
                break;
            case CaseInfoNotificationType.Dispatch:
                SelectDispatcherSubpage();
                break;
            default:
                break;
        }
    }

    private void SelectOfficersOnSceneSubpage()
    {
        //Uses string formatting to add underline to name to indicate which subpage is selected
        string text = officersOnSceneLabel.text.Replace("<u>", "").Replace("</u>", "");
        // Earlier underline tags are removed from both labels before the selected one is wrapped
        // again, so only one label is underlined at a time.
        officersOnSceneLabel.text = "<u>" + text + "</u>";
        dispatcherLabel.text = dispatcherLabel.text.Replace("<u>", "").Replace("</u>", "");
        officersOnSceneLabel.color = subHeaderButtonSelectedColor;
        dispatcherLabel.color = subHeaderButtonDisabledColor;
        officersOnScenePage.SetActive(true);
        dispatchPage.SetActive(false);
    }
    private void SelectDispatcherSubpage()
    {
        //Uses string formatting to add underline to name to indicate which subpage is selected
        string text = dispatcherLabel.text.Replace("<u>", "").Replace("</u>", "");
        dispatcherLabel.text = "<u>" + text + "</u>";
        officersOnSceneLabel.text = officersOnSceneLabel.text.Replace("<u>", "").Replace("</u>", "");
        dispatcherLabel.color = subHeaderButtonSelectedColor;
        officersOnSceneLabel.color = subHeaderButtonDisabledColor;
        officersOnScenePage.SetActive(false);
        dispatchPage.SetActive(true);
    }

    public void OnPageOpen()
    {
        // Nothing was queued yet, so there are no entries to reveal.
        if (entriesReadyToShow == null)
        {
            return;
        }

        foreach (CaseInfoEntry caseInfoEntry in entriesReadyToShow)
        {
            caseInfoEntry.gameObject.SetActive(true);
        }
        // Cleared after showing so the same entries are not activated again the next time the page
        // opens.
        entriesReadyToShow.Clear();
    }

    public void OnPageClose()
    {
        //Not needed
    }

    #region NETWORKING

    public void LazyRegister()
    {
        Telegram.Register<CaseInfoNotificationType>("SelectSubpage", this.photonView, SelectSubpage);
    }

    #endregion
}
