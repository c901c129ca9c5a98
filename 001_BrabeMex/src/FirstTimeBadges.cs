/*
 * Shows marker objects arranged in trees, where a marker is active if its own key's condition
 * holds or any descendant's does. Awake maps every key in each tree to that tree's top-level
 * badge, so UpdateBadge on any key re-evaluates the whole tree containing it. Start evaluates each
 * top-level key once. The login, logout, settings and nickname callbacks re-evaluate their keys,
 * and Update re-evaluates "reload" whenever its time check flips. Static UpdateBadge reaches the
 * instance through VXRLMenu and does nothing before the menu is initialized.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Startup;

public class FirstTimeBadges : VXRLCallbacks
{
    [System.Serializable]
    public struct Badge
    {
        /// <summary>
        /// An empty key keeps this badge and its whole subtree out of the lookup.
        /// </summary>
        public string key;
        public GameObject badge;
        public Badge[] children;
    }

    [SerializeField] private Badge[] badges;

    /// <summary>
    /// Maps each key to the root of its tree, not to the badge that holds the key.
    /// </summary>
    private Dictionary<string, Badge> badgeLookup;
    private bool reloadChecker;

    #region Unity Methods

    private void Awake()
    {
        // With no badges the lookup stays null, and UpdateBadge then returns early.
        if (badges == null) return;

        badgeLookup = new Dictionary<string, Badge>();

        for (int i = 0; i < badges.Length; i++)
        {
            AddSubtreeKeysToLookup(badgeLookup, badges[i], badges[i]);
        }

        // ---- local function ----
        void AddSubtreeKeysToLookup(Dictionary<string, Badge> lookup, Badge root, Badge current)
        {
            if (string.IsNullOrEmpty(current.key))
                return;

            // With duplicate keys, the first tree indexed keeps the key.
            if (!lookup.ContainsKey(current.key))
                lookup.Add(current.key, root);

            if (current.children == null)
                return;

            for (int i = 0; i < current.children.Length; i++)
                AddSubtreeKeysToLookup(lookup, root, current.children[i]);
        }
        // ---- end local function ----
    }

    private void Start()
    {
        for (int i = 0; i < badges.Length; i++)
        {
            UpdateBadge(badges[i].key);
        }
    }
    #endregion

    #region Public Methods

    public static void UpdateBadge(string key)
    {
        if (!VXRLMenu.Initialized)
            return;

        FirstTimeBadges inst = VXRLMenu.Other.FirstTimeBadges;

        if (string.IsNullOrEmpty(key) || inst.badgeLookup == null)
            return;

        if (!inst.badgeLookup.TryGetValue(key, out Badge root))
            return;

        // One recursive updater only
        inst.UpdateBadgeRecursive(ref root);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Depth-first evaluation with no short-circuit: every descendant's object is set. Example: a
    /// child whose condition is true makes its parent active even when the parent's own condition
    /// is false.
    /// </summary>
    private bool UpdateBadgeRecursive(ref Badge b)
    {
        // Self state
        bool selfActive = GetActiveStateForKey(b.key);

        // Children are always evaluated, even if self is already active
        bool childDeepActive = false;
        if (b.children != null)
        {
            for (int i = 0; i < b.children.Length; i++)
            {
                // The child is taken by reference to its array slot instead of being copied.
                ref Badge child = ref b.children[i];
                if (UpdateBadgeRecursive(ref child))
                {
                    childDeepActive = true;
                }
            }
        }

        bool finalDeepActive = selfActive || childDeepActive;

        if (b.badge != null)
        {
            b.badge.SetActive(finalDeepActive);
        }

        return finalDeepActive;
    }

    /// <summary>
    /// Per-key logic; returns the "self" condition of a badge.
    /// </summary>
    private bool GetActiveStateForKey(string key)
    {
        // Keys without a case are always inactive. "reload" reads the flag that Update maintains.
        return key switch
        {
            "avatar_customization" =>
                VXRLMenu.Initialized
                && !VXRLMenu.MiniMenu
                && VXRAccount.Instance
                && VXRAccount.Instance.IsLoggedIn
                && !VXRAccount.Instance.IsLoggedInDemoAccount
                && VXRAccount.Instance.AvatarCustomization != null
                && !VXRAccount.Instance.HasCustomizedBefore,

            "nickname" =>
                PhotonNetwork.NickName.StartsWith("Guest")
                && VXRLMenu.Initialized
                && VXRLMenu.Profile.PlayerMenu.changeName.interactable,

            "reload" =>
                reloadChecker,

            "shopify_cart" =>
                VXRLMenu.Shop.ShopifyCart.Count > 0,

            "avatar_height" =>
                VXRSettingsManager.IsReady
                && VXRSettingsManager.Instance.SeatedSetting
                && !VXRSettingsManager.Instance.HasChangedHeight,

            "allow_mic" =>
                !VXRAccount.Instance
                || !VXRAccount.Instance.HasMicPermission,

            _ => false
        };
    }
    #endregion

    #region Callbacks

    public override void OnLoginSuccessful()
    {
        UpdateBadge("avatar_customization");
    }

    public override void OnLogoutSuccessful()
    {
        UpdateBadge("avatar_customization");
    }

    public override void OnUserSettingsUpdated()
    {
        UpdateBadge("avatar_height");
    }

    public override void OnNickNameChanged()
    {
        UpdateBadge("nickname");
    }
    #endregion

    #region Update

    private void Update()
    {
        bool prevChecker = reloadChecker;
        // The flag turns true once more than 300 seconds have passed since lastLoadComplete,
        // measured in UTC.
        reloadChecker = (System.DateTime.UtcNow - LabsDontDestroyOnLoad.Instance.OtherData.lastLoadComplete).TotalSeconds > 300;

        // The "reload" tree is re-evaluated only when the flag flips, not every frame.
        if (prevChecker != reloadChecker)
        {
            UpdateBadge("reload");
        }
    }
    #endregion
}
