using UnityEngine;
using Vuplex.WebView;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// The in-app browser: the screen that web links open their pages on.
    /// </summary>
    public class Desktop : MonoBehaviour
    {
        public static Desktop Instance { get; private set; }

        [SerializeField] private CanvasWebViewPrefab webViewPrefab;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Opens the page once the browser's web view is ready.
        /// </summary>
        public async void LoadURL(string url)
        {
            await webViewPrefab.WaitUntilInitialized();
            if (!this) return;
            webViewPrefab.WebView.LoadUrl(url);
        }
    }
}
