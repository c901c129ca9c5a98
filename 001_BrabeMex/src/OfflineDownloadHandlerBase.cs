/*
 * Shared base for the offline download screens. It holds the window and progress-bar references
 * and the record of one saved download, with issued, expiry and last-seen times. It also keeps the
 * limits that subclasses use when they save and list items. ExtendedExpiration and MaxOfflineItems
 * are worked out on first read and kept until a login or logout callback clears them through
 * ResetValues. ClearListItems and FormatExpiration help render the list, and DeleteOfflineArtifact
 * removes a saved file.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using BrabeMex.Startup;
using BrabeMex.Systems;
using BrabeMex.Misc;

public abstract class OfflineDownloadHandlerBase : VXRLCallbacks
{
    /// <summary>
    /// Download window class with references to objects used in offline downloads screen.
    /// </summary>
    [Serializable]
    public class OfflineDownloadsWindow
    {
        public GameObject gameObject;
        public TextMeshProUGUI counter;
        public TextMeshProUGUI info;
        /// <summary>
        /// Rows are cloned from templateItem and it is never destroyed. Its parent is the container
        /// that ClearListItems empties.
        /// </summary>
        public OfflineDownloadItem templateItem;
    }

    /// <summary>
    /// One saved item as read back from disk. The three tick fields are UTC DateTime ticks, and
    /// they are checked against DateTime.UtcNow.Ticks when files are loaded.
    /// </summary>
    [Serializable]
    public class OfflineDownload
    {
        public string filePath;
        public string id;
        public string name;
        public string versionHash;
        public byte[] thumbnailImage;
        public long issuedUtcTicks;
        public long expiresUtcTicks;
        public long lastSeenUtcTicks;
    }

    /// <summary>
    /// Window references available to sub-classes.
    /// </summary>
    protected abstract OfflineDownloadsWindow Window { get; }

    /// <summary>
    /// A progress window and slider that subclasses show while a save runs.
    /// </summary>
    [SerializeField]
    protected GameObject asyncDownloadWindow;

    [SerializeField]
    protected Slider asyncDownloadSlider;

    /// <summary>
    /// How many days an offline artifact can be kept without launching.
    /// </summary>
    protected const int ExpirationDays = 14;

    /// <summary>
    /// Value of the extended expiration. DateTime.MinValue means none.
    /// </summary>
    private DateTime? _extendedExpiration = null;

    /// <summary>
    /// Computed lazily. The first read calls ExtendedCheck and caches its date, which is
    /// DateTime.MinValue when there is no matching purchase or no logged-in account. Later reads
    /// skip the purchase scan until ResetValues clears the cache.
    /// </summary>
    protected DateTime ExtendedExpiration
    {
        get
        {
            if (_extendedExpiration != null)
            {
                return (DateTime)_extendedExpiration;
            }

            ExtendedCheck(out var expiration);
            _extendedExpiration = expiration;
            return (DateTime)_extendedExpiration;
        }
    }

    private int? _maxOfflineItems = null;

    // Subclasses should implement returning MaxOfflineItems locally.
    protected abstract int LocalMaxOfflineItems();
    protected int MaxOfflineItems
    {
        get
        {
            if (_maxOfflineItems != null)
            {
                return (int)_maxOfflineItems;
            }

            // The subclass computes this once and it is then cached. An answer that depends on the
            // account is only recomputed after a login or logout reset.
            _maxOfflineItems = LocalMaxOfflineItems();
            return (int)_maxOfflineItems;
        }
    }

    /// <summary>
    /// Called by studio or module after scanning for offline downloads.
    /// </summary>
    public virtual void RefreshOfflineDownloadsWindow()
    {
        // Intentionally left blank
    }

    /// <summary>
    /// Deletes the offline artifact on disk.
    /// </summary>
    /// <param name="filePath"></param>
    public virtual void DeleteOfflineArtifact(string filePath)
    {
        // Null or empty paths are ignored, and so are files that are already gone.
        if (string.IsNullOrEmpty(filePath))
            return;

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    /// <summary>
    /// Clears all list items except the template item.
    /// </summary>
    protected void ClearListItems()
    {
        if (Window.templateItem == null)
            return;

        Transform parent = Window.templateItem.transform.parent;

        if (parent == null)
            return;

        // Children are collected first and destroyed afterwards, so the loop walks a child list
        // that does not change. Destroy takes effect at the end of the frame, so removed rows
        // still count as children until then.
        var toDestroy = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child != Window.templateItem.transform)
            {
                toDestroy.Add(child);
            }
        }

        foreach (Transform child in toDestroy)
        {
            if (child != null && child.gameObject != null)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Format the offline snapshot's expiration for display.
    /// </summary>
    /// <param name="expiresUtcTicks"></param>
    /// <returns></returns>
    protected VXRLTranslation FormatExpiration(long expiresUtcTicks)
    {
        DateTime expiresUtc = new DateTime(expiresUtcTicks, DateTimeKind.Utc);
        DateTime nowUtc = DateTime.UtcNow;

        if (expiresUtc <= nowUtc)
            return new VXRLTranslation("vxrlmenu_offline_expired");

        TimeSpan timeLeft = expiresUtc - nowUtc;
        // The cast truncates, so this branch catches anything from 1 day up to just under 2. For
        // example, 36 hours gives TotalDays 1.5, which casts to 1 and uses the singular key. The
        // next branch therefore only sees 2 days or more, and 3.7 days shows as 3.
        if ((int)timeLeft.TotalDays == 1) // Days
        {
            return new VXRLTranslation("vxrlmenu_offline_expires_day");
        }
        else if (timeLeft.TotalDays > 1)
        {
            return new VXRLTranslation("vxrlmenu_offline_expires_days")
                .WithParameters((int)timeLeft.TotalDays + "");
        }
        else if ((int)timeLeft.TotalHours == 1) // Hours
        {
            return new VXRLTranslation("vxrlmenu_offline_expires_hour");
        }
        else if (timeLeft.TotalHours > 1)
        {
            return new VXRLTranslation("vxrlmenu_offline_expires_hours")
                .WithParameters((int)timeLeft.TotalHours + "");
        }

        // When less than an hour is left but the item has not expired, a default translation is
        // returned.
        return new VXRLTranslation();
    }

    /// <summary>
    /// Clear cached extended offline purchase status on login.
    /// </summary>
    public override void OnLoginSuccessful()
    {
        // Purchases can differ between accounts, so both cached values are dropped and recomputed
        // on the next read.
        ResetValues();
    }

    /// <summary>
    /// Clear cached extended offline purchase status on logout.
    /// </summary>
    public override void OnLogoutSuccessful()
    {
        ResetValues();
    }

    /// <summary>
    /// Reset all cached values that might change on login/logout.
    /// </summary>
    private void ResetValues()
    {
        _extendedExpiration = null;
        _maxOfflineItems = null;
    }

    /// <summary>
    /// Retrieve the expiration from the offline queue product if it exists, or return false.
    /// </summary>
    /// <param name="expiration"></param>
    protected bool ExtendedCheck(out DateTime expiration)
    {
        // This is set before any exit, so callers get DateTime.MinValue whenever nothing matches.
        expiration = DateTime.MinValue;

        if (VXRAccount.Instance == null || !VXRAccount.Instance.IsLoggedIn)
            return false;

        foreach (VXRAccountPurchase purchase in VXRAccount.Instance.purchases)
        {
            // The first purchase whose product ID has this prefix wins, and later matches are
            // never checked.
            if (purchase.productID.StartsWith("extended-offline"))
            {
                expiration = purchase.expirationDate;
                return true;
            }
        }

        return false;
    }
}
