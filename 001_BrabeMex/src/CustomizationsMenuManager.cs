/*
 * Initializes every section of the tabs found under tabsContent on Start, then sets IsGenerated.
 * The menu headers behave like an accordion: SetActiveHeader marks one header active and shows
 * only its tabs. Selecting the already active header again collapses all of them. CheckFirstTime
 * shows the first-time avatar prompt only for a full menu and a logged-in, non-demo account that
 * has not customized before.
 */
using BrabeMex.Startup;
using UnityEngine;

public class CustomizationsMenuManager : MonoBehaviour
{
    public CustomizationsTabsManager[] headers;

    [HideInInspector] public PlayerCustTab[] tabs;
    public AvatarCustSection[] sections;

    public AvatarCustButton buttonTemplate;
    public AvatarCustSlider sliderTemplate;

    private CustomizationsMenuManager menuContentManager;

    [SerializeField] RectTransform tabsContent;
    private CustomizationsTabsManager activeMenuHead;

    public CustomizationsMenuManager GetHandler
    {
        get { return menuContentManager; }
    }
    [SerializeField] GameObject firstTimeAvatar;

    public bool IsGenerated = false;

    private void Start()
    {
        // The argument-free GetComponentsInChildren skips inactive objects, so tabs inactive at
        // Start are not collected and their sections never get Init.
        tabs = tabsContent.gameObject.GetComponentsInChildren<PlayerCustTab>();
        StartInitializations();
    }

    public void StartInitializations()
    {
        InitializeSections();
    }

    /// <summary>
    /// Collapses everything by closing every listed section and every header's tabs.
    /// </summary>
    public void OnStart()
    {
        CloseAllSections();
        CloseAllTabs();
    }

    public void CheckFirstTime()
    {
        // Every condition must hold; a missing account instance hides the prompt.
        firstTimeAvatar.SetActive(!VXRLMenu.MiniMenu && VXRAccount.Instance && VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount && !VXRAccount.Instance.HasCustomizedBefore);
    }

    private void InitializeSections()
    {
        foreach (PlayerCustTab tab in tabs)
        {
            foreach (AvatarCustSection section in tab.GetSections)
            {
                // The manager is set before Init, because Init reads buttonTemplate from it.
                section.menuContentManager = this;
                section.Init(tab);
            };
        }

        IsGenerated = true;
    }

    /// <summary>
    /// Hides only each tab's selection arrow; the tabs stay visible.
    /// </summary>
    public void DisableAllTabs()
    {
        foreach (PlayerCustTab tab in tabs)
        {
            tab.selectedArrow.SetActive(false);
        }
    }

    /// <summary>
    /// Disables all tabs across all menu headers.
    /// </summary>
    public void CloseAllTabs()
    {
        foreach (CustomizationsTabsManager header in headers)
        {
            header.DisableAllItems();
        }
    }

    public void CloseAllSections()
    {
        foreach (AvatarCustSection section in sections)
        {
            section.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Disables all tabs across all menu headers except for the given tab
    /// </summary>
    public void CloseAllTabsExcept(CustomizationsTabsManager active)
    {
        foreach (CustomizationsTabsManager header in headers)
        {
            // The decision uses each header's isActive flag, which SetActiveHeader updates just
            // before calling this.
            if (!header.isActive)
            {
                header.DisableAllItems();
            }
            else
            {
                header.EnableAllItems();
            }
        }
    }

    /// <summary>
    /// Toggles between opening and closing the tabs of a menu header.
    /// </summary>
    public void SetActiveHeader(CustomizationsTabsManager activeHeader)
    {
        // Selecting the open header again clears the active header and collapses all tabs.
        if (activeHeader == activeMenuHead)
        {
            activeMenuHead = null;
            CloseAllTabs();
            return;
        }

        // Exactly one header, the one passed in, ends up with isActive set.
        foreach (CustomizationsTabsManager header in headers)
        {
            if (header != activeHeader)
            {
                header.isActive = false;
            }
            else
            {
                header.isActive = true;
                activeMenuHead = header;
            }
        }

        CloseAllTabsExcept(activeMenuHead);
    }
}
