/*
 * Sends on-screen keyboard clicks into a Vuplex web view and shows the keyboard's sections only
 * while a web view is connected and its object is active. Start and OnEnable call Connect, which
 * cancels any earlier connect task and starts a new one. That task waits for _isInitialized,
 * stores the web view through ConnectedWebView (whose setter re-syncs visibility), turns off the
 * prefab's own keyboards and focuses the page. Visibility asked for before initialization is held
 * in pendingVisibility and applied by a coroutine later.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Vuplex.WebView;
using VXRL.Shared.TextControllers;

/// <summary>
/// Implementation of <see cref="VXRLKeyboard_Base"/> for a web view.
/// Sits in front of a <see cref="CanvasWebViewPrefab"/> and forwards each key 
/// through <see cref="IWithKeyDownAndUp"/> for keydown/keyup events, else it
/// simply uses that webview's focused element to type the key it clicks.
/// </summary>
public class VXRLKeyboard_WebView : VXRLKeyboard_Base
{
    [SerializeField] CanvasWebViewPrefab webView;

    Coroutine applyVisibilityWhenReady;

    private bool hasPendingVisibility;
    private bool pendingVisibility;

    CanvasWebViewPrefab _connectedWebView;
    /// <summary>
    /// Returns null if no prefab is connected, or if its web view is not created yet or is
    /// disposed, so each sender needs one check.
    /// </summary>
    IWebView ReadyWebView
    {
        get
        {
            if (_connectedWebView == null) return null;
            var wv = _connectedWebView.WebView;
            if (wv == null || wv.IsDisposed) return null;
            return wv;
        }
    }

    #region Sending keys to the webview
    private void SendToWebView(string key)
    {
        var wv = ReadyWebView;
        if (wv == null || string.IsNullOrEmpty(key)) return;
        wv.SetFocused(true);
        // Web views that support separate key events get a down/up pair; others fall back to
        // SendKey.
        if (wv is IWithKeyDownAndUp withKeys)
        {
            withKeys.KeyDown(key, KeyModifier.None);
            withKeys.KeyUp(key, KeyModifier.None);
        }
        else wv.SendKey(key);
    }

    protected override void KeyClicked(string keyOutput)
    {

        BackspaceLetGo();

        if (ReadyWebView == null) return;

        // A "//" prefix marks a named key, and the rest is sent whole, so "//Backspace" sends
        // "Backspace" once and not one key per character.
        if (keyOutput.StartsWith("//"))
        {
            SendToWebView(keyOutput[2..]); // This is for special characters
            return;
        }

        // Caps lock On lasts for one keystroke: any non-empty normal output turns it off, but
        // named keys do not.
        if (!string.IsNullOrEmpty(keyOutput) && capsLockMode == CapsLockMode.On)
            capsLockMode = CapsLockMode.Off;

        foreach (char ch in keyOutput)
            SendToWebView(ch.ToString());
    }
    #endregion

    public void SetVisible(bool visible)
    {
        pendingVisibility = visible;
        hasPendingVisibility = true;

        // Later calls overwrite pendingVisibility, so only the latest request is applied once
        // initialized.
        if (_isInitialized)
        {
            ApplyVisibility(visible);
            hasPendingVisibility = false;
            return;
        }

        TryStartVisibilityCoroutine();
    }

    private void TryStartVisibilityCoroutine()
    {
        if (!hasPendingVisibility || _isInitialized) return;

        // Coroutines can't start on inactive objects, so OnEnable retries; the null check keeps at
        // most one waiting coroutine.
        if (gameObject.activeInHierarchy && applyVisibilityWhenReady == null)
            applyVisibilityWhenReady = StartCoroutine(ApplyVisibilityWhenReady());
    }

    private System.Collections.IEnumerator ApplyVisibilityWhenReady()
    {
        while (!_isInitialized)
            yield return null;

        // Cleared before applying, so a later request can start a fresh coroutine.
        applyVisibilityWhenReady = null;

        if (hasPendingVisibility)
        {
            ApplyVisibility(pendingVisibility);
            hasPendingVisibility = false;
        }
    }

    private void ApplyVisibility(bool visible)
    {
        if (sectionObjects == null) return;
        for (int i = 0; i < sectionObjects.Length; i++)
        {
            VXRLKeyboardSection sec = sectionObjects[i];
            if (sec != null)
                sec.gameObject.SetActive(visible && !sec.beginDisabled);
        }
    }

    protected override void Start()
    {
        base.Start();
        Connect();
    }

    private void OnEnable()
    {
        TryStartVisibilityCoroutine();
        Connect();
        if (_isInitialized)
            SyncVisibilityToWebView();
    }

    public override void ClearAll()
    {
        // Select-all needs the Control modifier, so web views without key down/up are left alone;
        // Ctrl+A then Backspace empties the focused field.
        if (ReadyWebView is not IWithKeyDownAndUp withKeys) return;
        withKeys.KeyDown("a", KeyModifier.Control);
        withKeys.KeyUp("a", KeyModifier.Control);
        SendToWebView("Backspace");
    }

    protected override void Backspace() => SendToWebView("Backspace");

    CanvasWebViewPrefab ConnectedWebView
    {
        get { return _connectedWebView; }
        set
        {
            _connectedWebView = value;
            SyncVisibilityToWebView();
        }
    }

    private void SyncVisibilityToWebView()
    {
        bool isRootWebView = webView != null && webView.gameObject.activeInHierarchy;
        SetVisible(_connectedWebView != null && isRootWebView);
    }

    private void Connect()
    {
        // Cancelling stops an earlier connect task, which checks its token each frame, from
        // finishing after a re-enable.
        _connectingCts?.Cancel();
        _connectingCts?.Dispose();
        _connectingCts = new CancellationTokenSource();
        _ = ConnectingToKeyboardAsync(_connectingCts.Token);
    }

    CancellationTokenSource _connectingCts;
    private async Task ConnectingToKeyboardAsync(CancellationToken ct)
    {
        while (!_isInitialized)
        {
            if (ct.IsCancellationRequested) return;
            await Awaitable.NextFrameAsync();
        }

        if (ct.IsCancellationRequested) return;
        ConnectedWebView = webView;

        if (webView == null) return;

        // Leaves key input to this component rather than the prefab's own or the native on-screen
        // keyboard.
        webView.KeyboardEnabled = false;
        webView.NativeOnScreenKeyboardEnabled = false;

        await webView.WaitUntilInitialized();
        // The token is checked again because the await can outlast a later Connect or OnDestroy.
        if (ct.IsCancellationRequested) return;

        if (webView.WebView != null && !webView.WebView.IsDisposed)
            webView.WebView.SetFocused(true);
    }

    private void OnDestroy()
    {
        _connectingCts?.Cancel();
        _connectingCts?.Dispose();
        _connectingCts = null;
    }
}
