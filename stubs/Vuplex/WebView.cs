// Stands in for Vuplex 3D WebView (Vuplex.WebView): a web view that keeps the URL it is sent to and raises UrlChanged;
// no page is loaded or drawn, and there is no cookie manager on this platform.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// StandInWebView keeps a history list and an index: LoadUrl drops entries ahead of the index
    /// and appends, GoBack and GoForward move within bounds and do nothing at either end, and each
    /// move raises UrlChanged; focus and keys are ignored, and MessageEmitted is never raised.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public readonly T Value;
        public EventArgs(T value) { Value = value; }
    }

    public class UrlChangedEventArgs : EventArgs
    {
        public readonly string Url;
        public UrlChangedEventArgs(string url) { Url = url; }
    }

    [System.Flags]
    public enum KeyModifier { None = 0, Control = 1 }

    public interface IWebView
    {
        bool IsDisposed { get; }
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        void LoadUrl(string url);
        void GoBack();
        void GoForward();
        void SetFocused(bool focused);
        void SendKey(string key);
    }

    public interface IWithKeyDownAndUp
    {
        void KeyDown(string key, KeyModifier modifiers);
        void KeyUp(string key, KeyModifier modifiers);
    }

    public class Cookie
    {
        public string Name;
    }

    public interface ICookieManager
    {
        Task<Cookie[]> GetCookies(string url, string cookieName = null);
        Task<bool> DeleteCookies(string url, string cookieName = null);
    }

    public static class Web
    {
        public static ICookieManager CookieManager => null;
    }

    // The page history is kept; nothing else about a page is.
    class StandInWebView : IWebView
    {
        readonly System.Collections.Generic.List<string> history = new System.Collections.Generic.List<string>();
        int index = -1;

        public bool IsDisposed { get; set; }
        string Url => index >= 0 ? history[index] : null;
        public event EventHandler<UrlChangedEventArgs> UrlChanged;
        public event EventHandler<EventArgs<string>> MessageEmitted;

        public void LoadUrl(string url)
        {
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add(url);
            index++;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
        }

        public void GoBack()
        {
            if (index <= 0) return;
            index--;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(Url));
        }

        public void GoForward()
        {
            if (index >= history.Count - 1) return;
            index++;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(Url));
        }

        public void SetFocused(bool focused) { }

        public void SendKey(string key) { }
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        public bool KeyboardEnabled = true;
        public bool NativeOnScreenKeyboardEnabled;
        public float Resolution = 1f;
        StandInWebView webView;

        public IWebView WebView => webView;

        void Awake() => webView = new StandInWebView();

        void OnDestroy()
        {
            if (webView != null) webView.IsDisposed = true;
        }

        public async Task WaitUntilInitialized()
        {
            while (webView == null) await Awaitable.NextFrameAsync();
        }
    }
}

namespace Vuplex.WebView.Demos { internal static class NamespaceMarker { } }
