/*
 * Shows a welcome page with a set of tabs and a header greeting the player by their Photon
 * nickname. Each tab reports clicks through its OnClickTab event, and OnTabClick selects the
 * clicked tab and deselects the others. Tabs are shown in one of two ways: either the picked tab
 * is moved under a foreground parent, or tabs are hidden and shown as GameObjects. A back button
 * hands control to the inventory manager's page. The header text is set in Start and set again
 * whenever the nickname changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using NaughtyAttributes;
using BrabeMex.Misc;

public partial class ForensicsWelcomeUI : VXRLCallbacks
{
    /// <summary>
    /// When set, selection moves tab transforms between the two parents below instead of hiding and
    /// showing tab GameObjects.
    /// </summary>
    [SerializeField]
    private bool usesTabMoveToForeground;

    [ShowIf(nameof(usesTabMoveToForeground))]
    [SerializeField]
    private Transform tabForegroundParent;

    [ShowIf(nameof(usesTabMoveToForeground))]
    [SerializeField]
    private Transform tabOriginalParent;



    [SerializeField]
    private TextMeshProUGUI pageOneNicknameHeader;

    [SerializeField] private ForensicsInventoryUIManager UIManager;

    [SerializeField] private Button backToInventroyButton;

    /// <summary>
    /// Every tab in this list is subscribed in Start, and every other tab is reset each time one is
    /// picked.
    /// </summary>
    [SerializeField] private List<WelcomeUITab> tabs;
    [SerializeField] private AudioSource pageTurnAudioSource;
    [SerializeField] private AudioSource buttonClickAudioSource;
    [SerializeField] private GameObject textHint;

    WelcomeUITab currentlySelectedTab;

    private void Start()
    {

        foreach (WelcomeUITab tab in tabs)
        {
            // The subscription is made once and never removed, so tabs added to the list after
            // Start do not report clicks.
            tab.OnClickTab += OnTabClick;
        }

        SetNickName();

        // The back button is optional; without it the page can only be left by other means.
        if (backToInventroyButton)
        {
            backToInventroyButton.onClick.AddListener(BackToInventory);
        }
    }

    private void BackToInventory()
    {
        UIManager.OpenInventoryPage();
    }


    /// <summary>
    /// Keeps the greeting in step with PhotonNetwork.NickName after it changes at runtime.
    /// </summary>
    public override void OnNickNameChanged()
    {
        SetNickName();
    }


    private void SetNickName()
    {
        if (pageOneNicknameHeader)
        {
            // The nickname is passed as the argument to the "forensics_letter_salutation" text
            // key.
            pageOneNicknameHeader.Translate("forensics_letter_salutation", PhotonNetwork.NickName);
        }
    }

    void OnTabClick(WelcomeUITab selectedTab)
    {

        if (selectedTab != currentlySelectedTab)
        {

            // The hint is hidden on the first tab pick and stays hidden afterwards.
            if (textHint.activeInHierarchy)
            {
                textHint.SetActive(false);
            }

            selectedTab.SelectTab();

            if (usesTabMoveToForeground)
            {

                // Assigning transform.parent keeps the tab's world position and only changes where
                // it sits in the hierarchy.
                selectedTab.transform.parent = tabForegroundParent;

                foreach (WelcomeUITab _tab in tabs)
                {
                    if (_tab != selectedTab)
                    {
                        // Every other tab is put back under the original parent, so at most one
                        // tab sits under the foreground parent.
                        _tab.transform.parent = tabOriginalParent;
                        _tab.DeselectTab();
                    }
                }

            }
            else
            {

                //if tabs swap with one another, we should not set the inactive tabs as false
                if (!selectedTab.swapsWithOtherTab)
                {
                    // The picked tab's own object is hidden unless it is flagged to swap with
                    // another tab.
                    selectedTab.gameObject.SetActive(false);
                }

                foreach (WelcomeUITab _tab in tabs)
                {
                    if (_tab != selectedTab)
                    {
                        // Re-enabling the other tabs brings back any tab that an earlier pick had
                        // hidden.
                        _tab.gameObject.SetActive(true);
                        _tab.DeselectTab();
                    }
                }
            }

            // Both sounds play on every handled pick, the page turn and the button click together.
            pageTurnAudioSource.Play();
            buttonClickAudioSource.Play();

        }
    }

}
