/*
 * Shows a PDF in a Vuplex canvas web view by loading a viewer page with the PDF name appended as a
 * query value. Nothing loads until Initialize supplies a name. After that, enabling the object
 * activates the web view's parent and loads the page, and disabling it loads a blank page and
 * hides the parent.
 */
using UnityEngine;
using Vuplex.WebView;

public class SimplePDFViewerInteractor : MonoBehaviour
{
    [SerializeField]
    private Camera _camera;

    public CanvasWebViewPrefab WebViewPrefab;

    private string Url => NorveVikLinks.BrabeMexBlob + "/VXRLSlideshowContent/PDFViewer.html?pdf=";
    private string pdfName;
    private bool initialized;
    public void Initialize(string pdf)
    {
        pdfName = pdf;
        bool wasInit = initialized;
        initialized = true;

        if (gameObject.activeInHierarchy)
        {
            // On the first Initialize of an object that is already active, OnEnable has already
            // run and returned early, so the load is started here directly.
            if (!wasInit)
            {
                OnEnable();
            }
        }
    }

    private async void OnEnable()
    {
        if (!initialized)
            return;

        if (WebViewPrefab == null)
            return;

        WebViewPrefab.transform.parent.gameObject.SetActive(true);
        await WebViewPrefab.WaitUntilInitialized();
        WebViewPrefab.Resolution = 10;

        WebViewPrefab.WebView.LoadUrl(Url + pdfName);
        WebViewPrefab.WebView.SetFocused(true);
    }

    private async void OnDisable()
    {
        if (!initialized)
            return;

        if (WebViewPrefab == null || WebViewPrefab.WebView is null)
            return;

        WebViewPrefab.WebView.SetFocused(false);
        await WebViewPrefab.WaitUntilInitialized();
        WebViewPrefab.Resolution = 10;

        WebViewPrefab.WebView.LoadUrl("about:blank");
        WebViewPrefab.transform.parent.gameObject.SetActive(false);
    }
}
