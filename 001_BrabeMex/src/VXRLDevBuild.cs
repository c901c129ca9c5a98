/*
 * Switches scene objects and account state for a development build: Awake swaps two object groups
 * once, and Update checks the signed-in account every frame, firing events for a missing or
 * non-employee login and turning on dev bundles and unlock-all for employees.
 */
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Startup;

public class VXRLDevBuild : MonoBehaviour {
    public GameObject[] toDisableIfDev;
    public GameObject[] toEnableIfDev;
    [SerializeField] private GameObject signInWindow;
    public UnityEvent notLoggedInFixer;
    public UnityEvent oopsNotEmployee;

    private static bool? _isDevBuild;

    /// <summary>
    /// The result is cached once VXRLJoinState.Instance exists; before that it returns false
    /// without caching, so a later read can still return true.
    /// </summary>
    public static bool IsDevBuild {
        get {
            if (_isDevBuild.HasValue)
                return _isDevBuild.Value;
            if (!VXRLJoinState.Instance)
                return false;
            _isDevBuild = VXRLInternalMetricsTracker.GetPlatformAndBuild().Item2 == "DevBuild" &&
                          VXRLOfflineLabsSettings.ShouldConnectToInternet;
            return _isDevBuild.Value;
        }
    }

    private void Awake() {
        if (!IsDevBuild)
            return;
        foreach (var g in toDisableIfDev)
            g.SetActive(false);
        foreach (var g in toEnableIfDev)
            g.SetActive(true);
    }

    private void Update() {
        if (!IsDevBuild)
            return;
        var loggedIn = VXRAccount.Instance != null && VXRAccount.Instance.IsLoggedIn;
        var loggedInAndEmployee = loggedIn && VXRAccount.Instance.IsLoggedInEmployee;
        if (!loggedIn && !signInWindow.activeInHierarchy)
            notLoggedInFixer?.Invoke();
        if (loggedIn && !loggedInAndEmployee)
            oopsNotEmployee?.Invoke();
        // Each toggle fires only while its setting is off, so it flips once and is not flipped
        // back on later frames.
        if (loggedInAndEmployee && !VXRSettingsManager.Instance.DevBundles)
            VXRLMenu.Profile.LoginLogoutHandler.ToggleDevBundles();
        if (loggedInAndEmployee && !VXRSettingsManager.Instance.UnlockAll)
            VXRLMenu.Profile.LoginLogoutHandler.ToggleUnlockAll();
    }
}
