/*
 * Runs the sign-in panel: password logins with an optional two-factor code, single sign-on through
 * an embedded Vuplex web view, logout, and toggles for developer settings. Each login path hides
 * the sign-in, separator and SSO controls behind an hourglass while the account call is awaited,
 * then restores them. Account callbacks inherited from VXRLCallbacks update the welcome text and
 * raise the onLogin and onLogout events. The SSO flow deletes the listed cookies before it loads
 * the start page, and any message the page emits is passed on as a login token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.Startup;
using Vuplex.WebView;

public class VXRLLoginLogoutHandler : VXRLCallbacks
{
    public NewVXRLInputField usernameInputField = null;
    public NewVXRLInputField passwordInputField = null;
    public NewVXRLInputField twoFactorInputField = null;
    public GameObject keyboardUI = null;
    public GameObject signInButton = null;
    public GameObject twoFactorWindow = null;
    public GameObject hourglass = null;
    public GameObject orSection = null;
    public GameObject ssoButton = null;
    public GameObject orientationPopup = null;
    public TextMeshProUGUI accountText = null;
    public TextMeshProUGUI errorText = null;
    public UnityEvent onLogin;
    public UnityEvent onLogout;
    /// <summary>
    /// Both login paths read whether this image's GameObject is active as the remember-me choice.
    /// </summary>
    public Image rememberMe; 
    [SerializeField] private CanvasWebViewPrefab _ssoPrefab;
    /// <summary>
    /// Assigned only in the constructor. It is the page both OpenSSOWindow and SSOHome load.
    /// </summary>
    private readonly string ssoURL;
    /// <summary>
    /// Maps each domain to one cookie name, and all of them are deleted before every SSO session.
    /// </summary>
    private readonly Dictionary<string, string> cookieDict;

    private void Start()
    {
        VXRLTranslationHandler.ClearImmediate(errorText);
    }

    /// <summary>
    /// Resends the same username and password, now with the code typed into the two-factor window.
    /// </summary>
    public void LoginWith2FA()
    {
        Login(twoFactorInputField.InputFieldText);
    }
    /// <summary>
    /// An empty code marks a first attempt without two-factor.
    /// </summary>
    public void Login()
    {
        Login("");
    }

    /// <summary>
    /// The username is lowercased before it is sent, while the password and code are sent exactly
    /// as typed.
    /// </summary>
    private async void Login(string twoFactor)
    {

        VXRLTranslationHandler.ClearImmediate(errorText);
       
        // The two-factor window is hidden on every attempt and comes back only when the account
        // call asks for a code.
        twoFactorWindow.SetActive(false);
        signInButton.SetActive(false);
        orSection.SetActive(false);
        ssoButton.SetActive(false);
        hourglass.SetActive(true);
        var success = await VXRAccount.Instance.ManualLogin(usernameInputField.InputFieldText.ToLower(),
                                                        passwordInputField.InputFieldText,
                                                       twoFactor, rememberMe.gameObject.activeSelf);
        // The second item of the result tuple decides whether the two-factor window reopens. Its
        // first item is not read here.
        if (success.Item2)
        {
            twoFactorWindow.SetActive(true); 
        }
        signInButton.SetActive(true);
        orSection.SetActive(true);
        ssoButton.SetActive(true);
        hourglass.SetActive(false);
        // The error text is filled from the account after the controls are restored, so the form
        // stays usable after a failure.
        VXRAccount.Instance.LatestLoginError(errorText);
    }

    /// <summary>
    /// Clears developer overrides. It skips the mini menu and the case where no dev option is on,
    /// and otherwise turns off unlock-all and dev bundles, empties the private org and notifies the
    /// OnDevCheats listeners.
    /// </summary>
    private void ExitDebug()
    {
        if (VXRLMenu.MiniMenu) {
            return;
        }

        if (!VXRAccount.Instance.OneOfTheDevThingsEnabled)
        {
            return;
        }
        VXRSettingsManager.Instance.UnlockAll = false;
        VXRSettingsManager.Instance.DevBundles = false;
        VXRSettingsManager.Instance.DevPrivateOrg = string.Empty;
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnDevCheats, vxrlListener => vxrlListener.OnDevCheats());
    }

    public async void Logout()
    {
        await VXRAccount.Instance.Logout();
        // Runs only after the logout call has completed.
        ExitDebug();
    }

    /// <summary>
    /// Demo accounts get a fixed welcome, and other accounts get one that includes the Photon
    /// nickname. Nothing changes while logged out.
    /// </summary>
    public override void OnNickNameChanged()
    {
        if (VXRAccount.Instance.IsLoggedIn)
        {
            if (VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                VXRLTranslationHandler.TranslateImmediate(accountText, "vxrlmenu_signin_welcome_demo");
            }
            else
            {
                VXRLTranslationHandler.TranslateImmediate(accountText, "vxrlmenu_signin_welcome", Photon.Pun.PhotonNetwork.NickName);
            }
        }
    }

    public void OrientationPopup()
    {
        // The popup shows only when an account instance exists and is logged in, and it has either
        // no current group or a group with an empty id.
        bool showOrientationPopup = VXRAccount.Instance && VXRAccount.Instance.IsLoggedIn &&
                                    (VXRAccount.Instance.accountInfo.current_group == null || string.IsNullOrEmpty(VXRAccount.Instance.accountInfo.current_group.id));
        orientationPopup.SetActive(showOrientationPopup);
    }

    public override void OnLoginSuccessful()
    {
        OnNickNameChanged();
        onLogin?.Invoke();
    }

    public override void OnLogoutSuccessful()
    {
        VXRLTranslationHandler.TranslateImmediate(accountText, "vxrlmenu_signin_logged_out");
        onLogout?.Invoke();
    }


    public void ToggleDevBundles()
    {
        VXRSettingsManager.Instance.DevBundles = !VXRSettingsManager.Instance.DevBundles;
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnDevCheats, vxrlListener => vxrlListener.OnDevCheats());
    }

    public void ToggleUnlockAll()
    {
        VXRSettingsManager.Instance.UnlockAll = !VXRSettingsManager.Instance.UnlockAll;
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnDevCheats, vxrlListener => vxrlListener.OnDevCheats());
    }

    /// <summary>
    /// Returns without showing anything if no prefab is assigned. The built-in and native keyboards
    /// are disabled so keyboardUI can be used instead. Initialization is awaited before cookies are
    /// cleared and the URL is loaded.
    /// </summary>
    public async void OpenSSOWindow() {
        if (_ssoPrefab == null)
        {
            return;
        }
        _ssoPrefab.KeyboardEnabled = false;
        _ssoPrefab.NativeOnScreenKeyboardEnabled = false;

        _ssoPrefab.transform.parent.gameObject.SetActive(true);

        if(keyboardUI != null){
            keyboardUI.SetActive(true);
        }

        await _ssoPrefab.WaitUntilInitialized();
        await WaitUntilCookiesCleared();
        _ssoPrefab.Resolution = 0.6f;

        _ssoPrefab.WebView.LoadUrl(ssoURL);
        _ssoPrefab.WebView.MessageEmitted += GotSSOMessage;
        _ssoPrefab.WebView.SetFocused(true);
    }

    /// <summary>
    /// Unsubscribes the message handler and loads a blank page, so the sign-in page no longer runs
    /// or reports. Then it hides the prefab's parent.
    /// </summary>
    public async void CloseSSOWindow()
    {
        if (_ssoPrefab == null || _ssoPrefab.WebView == null)
        {
            return;
        }
        _ssoPrefab.WebView.SetFocused(false);
        await _ssoPrefab.WaitUntilInitialized();
        _ssoPrefab.Resolution = 0.6f;

        _ssoPrefab.WebView.LoadUrl("about:blank");
        _ssoPrefab.WebView.MessageEmitted -= GotSSOMessage;

        _ssoPrefab.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Logs the first cookie's name for the new URL's host. If the URL can't be parsed as a Uri,
    /// the whole string is used as the lookup key.
    /// </summary>
    private async void WebView_UrlChanged(object sender, UrlChangedEventArgs e) {
        if (Web.CookieManager == null) {
            Debug.Log("Web.CookieManager isn't supported on this platform.");
            return;
        }
        var baseUrl = e.Url;
        try
        {
            baseUrl = new Uri(baseUrl).Host;
        }
        catch (UriFormatException) {
            Debug.LogError("Invalid URL format: " + baseUrl);
        }
        var cookies = await Web.CookieManager.GetCookies(baseUrl);
        if (cookies.Length > 0) {
            Debug.Log("Cookie: " + cookies[0]?.Name);
        } else {
            Debug.Log("Cookie not found.");
        }
    }

    /// <summary>
    /// Any message from the page is taken as the token. The window closes first, and then the
    /// controls toggle around the login the same way a password login does.
    /// </summary>
    private async void GotSSOMessage(object sender, EventArgs<string> e){
        CloseSSOWindow();
        VXRLTranslationHandler.ClearImmediate(errorText);
        signInButton.SetActive(false);
        orSection.SetActive(false);
        ssoButton.SetActive(false);
        hourglass.SetActive(true);
        await VXRAccount.Instance.LoginViaToken(e.Value, rememberMe.gameObject.activeSelf);
        signInButton.SetActive(true);
        orSection.SetActive(true);
        ssoButton.SetActive(true);
        hourglass.SetActive(false);
    }
    /// <summary>
    /// Like SSOBack and SSOHome, this does nothing until the web view exists.
    /// </summary>
    public void SSOForward()
    {
        if (_ssoPrefab == null || _ssoPrefab.WebView == null)
        {
            return;
        }
        _ssoPrefab.WebView.GoForward();
    }
    public void SSOBack()
    {
        if (_ssoPrefab == null || _ssoPrefab.WebView == null)
        {
            return;
        }
        _ssoPrefab.WebView.GoBack();
    }
    public void SSOHome()
    {
        if (_ssoPrefab == null || _ssoPrefab.WebView == null)
        {
            return;
        }
        _ssoPrefab.WebView.LoadUrl(ssoURL);
    }

    /// <summary>
    /// Deletions are awaited one at a time. Platforms without a cookie manager return with nothing
    /// deleted.
    /// </summary>
    private async Task WaitUntilCookiesCleared()
    {
        if (Web.CookieManager == null)
        {
            Debug.Log("Web.CookieManager isn't supported on this platform.");
            return;
        }

        foreach (KeyValuePair<string, string> entry in cookieDict)
        {
            await Web.CookieManager.DeleteCookies(entry.Key, entry.Value);
        }
    }

    /// <summary>
    /// Both fields are readonly, so they can only be assigned here or in their initializers.
    /// </summary>
    public VXRLLoginLogoutHandler()
    {
        ssoURL = "https://account.labsportal.example/auth/start-sso?app=brabemex";
        cookieDict = new Dictionary<string, string>
        {
            { "labsportal.example", "vxr_account_token" },
            { "clever.com", "district" }
        };
    }

}
