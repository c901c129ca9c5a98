/*
 * Runs the developer cheat panel: it shows and tints the unlock-all, dev-bundles and
 * private-organization toggles from VXRSettingsManager, and builds one button per organization the
 * user can pick. Organization ids reach AddToOrgList, which starts CacheOrgName for unseen ids.
 * That fetch marks the id as pending in _currentlyCaching, requests the group over HTTP, and
 * stores the name or a fallback in the static _cachedOrgNames. OnModulesLoaded waits until nothing
 * is pending, then rebuilds the buttons from that cache. Choosing a button, or resetting cheats
 * for a non-employee, writes the settings and broadcasts OnDevCheats, which brings every listener,
 * this one included, back to UpdateDebugUI.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;
using BrabeMex.Startup;

public class LocalDevCheatSettings : VXRLCallbacks
{

    /// <summary>
    /// Panel that OnLocalSettingsUpdated shows or hides.
    /// </summary>
    [SerializeField] private GameObject debugSettings;

    /// <summary>
    /// Tinted vxrlPurple while the matching cheat is on and white otherwise.
    /// </summary>
    [SerializeField] private Image debugUnlockImage;
    [SerializeField] private Image debugDevBundlesImage;
    [SerializeField] private Image debugPrivateBundlesImage;

    /// <summary>
    /// Labels made visible only while the matching cheat is active.
    /// </summary>
    [SerializeField] private TextMeshProUGUI devBundlesDebugField;
    [SerializeField] private TextMeshProUGUI unlockDebugField;
    [SerializeField] private TextMeshProUGUI privateBundlesDebugField;

    [SerializeField] private RectTransform orgContainer;
    [SerializeField] private GameObject orgPrefab;

    /// <summary>
    /// Ids added through AddToOrgList with no duplicates; the static methods reach it through
    /// VXRLMenu.Settings.LocalDevCheatSettings.
    /// </summary>
    private readonly HashSet<string> listOfOrgs = new();
    private Color vxrlPurple = new(0.81f , 0.76f, 1f);

    private void Start()
    {
        // Without an account instance at start, the labels wait for the next OnDevCheats to be
        // refreshed.
        if (VXRAccount.Instance != null)
        {
            UpdateDebugUI();
        }
    }

    /// <summary>
    /// Static so the static CacheOrgName can rename the selection once its name arrives; "None"
    /// matches the empty-id button.
    /// </summary>
    public static string SelectedGroupName = "None";
    
    public void UpdateDebugUI()
    {

        // Each reference is null-checked, so a panel missing one of these labels still updates the
        // rest.
        if (unlockDebugField)
        {
            unlockDebugField.gameObject.SetActive(VXRSettingsManager.Instance.UnlockAll);
        }

        if (devBundlesDebugField)
        {
            devBundlesDebugField.gameObject.SetActive(VXRSettingsManager.Instance.DevBundles);
        }

        if (privateBundlesDebugField)
        {
            privateBundlesDebugField.gameObject.SetActive(
                !string.IsNullOrEmpty(VXRSettingsManager.Instance.DevPrivateOrg));
            // The label reads SelectedGroupName only here, so a name fetched later shows after the
            // next UpdateDebugUI call.
            privateBundlesDebugField.text = $"{SelectedGroupName}'s Private Bundles Visible!";
        }
    }

    public override void OnLocalSettingsUpdated()
    {
        base.OnLocalSettingsUpdated();

        // True only for a logged-in employee in the initialized full menu, not the mini menu.
        var isDummy = VXRLMenu.Initialized && !VXRLMenu.MiniMenu && VXRAccount.Instance.IsLoggedInEmployee;
        // A non-employee still sees the panel while OneOfTheDevThingsEnabled is true.
        debugSettings.SetActive(isDummy || VXRAccount.Instance.OneOfTheDevThingsEnabled);

        if (isDummy || VXRAccount.Instance.OneOfTheDevThingsEnabled)
        {
            debugUnlockImage.color = VXRSettingsManager.Instance.UnlockAll ? vxrlPurple : Color.white;
            debugDevBundlesImage.color = VXRSettingsManager.Instance.DevBundles ? vxrlPurple : Color.white;
            debugPrivateBundlesImage.color = !string.IsNullOrEmpty(VXRSettingsManager.Instance.DevPrivateOrg) ? vxrlPurple : Color.white;
        }
    }

    public override void OnLoginSuccessful()
    {
        if (!VXRAccount.Instance.IsLoggedIn)
        {
            return;
        }
        
        CheckIfShouldCloseDevCheats();
    }

    /// <summary>
    /// Turns off every cheat only when the menu is initialized, the user is not an employee and
    /// some cheat is on; otherwise it returns without change.
    /// </summary>
    public void CheckIfShouldCloseDevCheats()
    {   
        if (!VXRLMenu.Initialized)
        {
            return;
        }

        if (VXRAccount.Instance.IsLoggedInEmployee)
        {
            return;
        }
        
        if (!VXRAccount.Instance.OneOfTheDevThingsEnabled)
        {
            return;
        }

        VXRSettingsManager.Instance.UnlockAll = false;
        VXRSettingsManager.Instance.DevBundles = false;
        VXRSettingsManager.Instance.DevPrivateOrg = string.Empty;
        
        // The broadcast reaches OnDevCheats on all listeners, so each dependent view refreshes
        // after the settings change.
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnDevCheats,
            vxrlListener => vxrlListener.OnDevCheats());
    }
    
    public override void OnDevCheats()
    {
        UpdateDebugUI();
    }

    private void SelectGroup(string id, string name)
    {
        // The name is set before the broadcast so UpdateDebugUI labels the new selection.
        SelectedGroupName = name;
        VXRSettingsManager.Instance.DevPrivateOrg = id;

        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnDevCheats,
            vxrlListener => vxrlListener.OnDevCheats());
    }

    public override async void OnModulesLoaded()
    {
        base.OnModulesLoaded();
        // async void: polls once per frame until no fetch is pending, so the buttons are built
        // from finished names and not from gaps.
        while (_currentlyCaching.Count > 0)
        {
            await Awaitable.NextFrameAsync();
        }

        foreach (Transform child in orgContainer.transform)
        {
            // Only active children are destroyed, so an inactive child under the container is
            // kept.
            if (child.gameObject.activeSelf)
            {
                Destroy(child.gameObject);
            }
        }

        // The empty id clears DevPrivateOrg when chosen, which hides the private bundles label.
        CreateOrgButton(string.Empty, "None");

        foreach (var org in _cachedOrgNames)
        {
            CreateOrgButton(org.Key, org.Value);
        }
    }

    private void CreateOrgButton(string id, string name)
    {
        var org = Instantiate(orgPrefab, orgContainer);
        org.SetActive(true);

        var button = org.GetComponentInChildren<Button>();
        button.GetComponentInChildren<TextMeshProUGUI>().text = name;
        // The button for the current selection is disabled; with DevPrivateOrg empty, the "None"
        // button is the disabled one.
        button.interactable = !Equals(id, VXRSettingsManager.Instance.DevPrivateOrg);
        button.onClick.AddListener(() => SelectGroup(id, name));
    }


    /// <summary>
    /// Static caches shared by all instances; an id whose fetch failed keeps
    /// "NO-ORGANIZATION-FOUND" here.
    /// </summary>
    private static readonly Dictionary<string, string> _cachedOrgNames = new();
    private static readonly HashSet<string> _currentlyCaching = new();
    public static void ClearOrgList()
    {
        if (!VXRLMenu.Initialized)
        {
            return;
        }
        
        VXRLMenu.Settings.LocalDevCheatSettings.listOfOrgs.Clear();
    }
    
    public static void AddToOrgList(string id)
    {
        if (!VXRAccount.Instance.IsLoggedInEmployee)
        {
            return;
        }

        // The fetch starts even before the menu is initialized; only the list update below needs
        // the menu.
        if (!_cachedOrgNames.ContainsKey(id) && !_currentlyCaching.Contains(id))
        {
            CacheOrgName(id);
        }

        if (!VXRLMenu.Initialized)
        {
            return;
        }
        
        var localDevCheatSettings = VXRLMenu.Settings.LocalDevCheatSettings;
        
        if (!localDevCheatSettings.listOfOrgs.Contains(id))
        {
            localDevCheatSettings.listOfOrgs.Add(id);
        }
    }

    /// <summary>
    /// Returns the cached name, "..." while a fetch is pending, "NO-ORGANIZATION-FOUND" for an id
    /// never requested, and "ERROR" for non-employees.
    /// </summary>
    public static string GetOrgName(string id)
    {
        if (!VXRAccount.Instance.IsLoggedInEmployee)
        {
            return "ERROR";
        }

        if (_cachedOrgNames.TryGetValue(id, out var cachedOrgName))
        {
            return cachedOrgName;
        }

        if (_currentlyCaching.Contains(id))
        {
            return "...";
        }
        return "NO-ORGANIZATION-FOUND";
    }

    /// <summary>
    /// Target shape for JsonUtility; only name is read.
    /// </summary>
    private class GroupInfo
    {
        public string id;
        public string name;
        public string logo;
    }

    private static async void CacheOrgName(string id)
    {
        if (_cachedOrgNames.ContainsKey(id))
        {
            return;
        }

        if (_currentlyCaching.Contains(id))
        {
            return;
        }

        if (!VXRAccount.Instance.IsLoggedInEmployee)
        {
            return;
        }

        // Marked pending before the request, so repeated AddToOrgList calls for this id start no
        // second fetch.
        _currentlyCaching.Add(id);
        
        var url = $"{NorveVikLinks.NexusApiUrl}/groups/{id}";
        var req = UnityWebRequest.Get(url);
        req.SetRequestHeader("Content-Type", "application/json");
        req.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
        var webRequestAsyncOp = req.SendWebRequest();
        
        // Polls once per frame instead of blocking until the request finishes.
        while (!webRequestAsyncOp .isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (req.result != UnityWebRequest.Result.Success)
        {
            // Any non-success result is cached under the same fallback text as an unknown id.
            _cachedOrgNames[id] = "NO-ORGANIZATION-FOUND";
        }
        else
        {
            var group = JsonUtility.FromJson<GroupInfo>(req.downloadHandler.text);
            // An empty or missing name falls back to the id itself.
            _cachedOrgNames[id] = string.IsNullOrEmpty(group.name) ? id : group.name;
        }

        // When this id is the selected private org, the display name moves from its earlier text
        // to the fetched one.
        if (VXRSettingsManager.Instance.DevPrivateOrg.Equals(id)
            && !SelectedGroupName.Equals(_cachedOrgNames[id]))
        {
            SelectedGroupName = _cachedOrgNames[id];
        }
        
        // Removed only after the cache is written, so OnModulesLoaded never sees an empty pending
        // set without the name in place.
        _currentlyCaching.Remove(id);
    }
}
