/*
 * Shows a PDF page by page on a UI RawImage, with page changes kept in step across a Photon room
 * unless `localOnly` is set. Start begins an async download. The download tries a
 * language-specific copy of the file, then the default-language copy, then the plain URL, and
 * opens the page that was requested while it was running. ChangePdfPage renders each page to a
 * texture once and keeps up to five in a cache, which it shares with any follower nodes. Followers
 * render nothing themselves: they show the leader's cached textures and pass their button presses
 * to the leader, so a leader must be set before Start runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UMA.Controls;
using UnityEngine;
using BrabeMex.Launcher;
using VXRLOnlineSync;
using Network;

using UnityEngine.Networking;
using Paroxe.PdfRenderer;
using UnityEngine.UI;
using Object = UnityEngine.Object;
public class PDFNodeManager : VXRLCallbacksPun, ILazyTelegram
{
    public string         pdfUrl;
    [SerializeField] private RawImage       pdfDisplay;
    [SerializeField] private GameObject     bufferAnim;
    [SerializeField] private RectTransform  controlsRect;
    [SerializeField] private TextMeshProUGUI pdfPageNumberText;
    [SerializeField] private bool           localOnly;
    private                  PDFDocument    _pdfDocument;

    /// <summary>
    /// Limit on rendered page textures held at once. Rendering one more page past this evicts the
    /// page that was rendered earliest.
    /// </summary>
    private const   int     MaxPdfPages = 5;

    /// <summary>
    /// Keys are zero-based page indices. It is internal so follower nodes can read the leader's
    /// textures directly.
    /// </summary>
    internal readonly Dictionary<int, Texture2D>  PdfPageCache   = new();
    private readonly  Queue<int>                  PdfPageHistory = new();

    private   bool _isLoading;
    private   bool IsFollower => leader != null;
    private   PDFNodeManager leader;

    private readonly List<PDFNodeManager> followers = new();

    private int _currentPdfPage;
    /// <summary>
    /// While a download is in progress, every assignment is also stored in `_lastPdfPage`, so
    /// StartDownload opens that page once the document arrives.
    /// </summary>
    private int CurrentPdfPage
    {
        get => _currentPdfPage;
        set
        {
            if(_isLoading)
                _lastPdfPage = value;
            _currentPdfPage = value;
        }
    }
    /// <summary>
    /// Page requested before the document was ready. It is null when nothing is pending.
    /// </summary>
    private int? _lastPdfPage;

    private void Start()
    {
        // A follower skips the download entirely and relies on its leader's document and cache.
        if(!IsFollower)
        {
            SetBufferAnim(true);
            StartDownload();
        }
        else
        {
            SetBufferAnim(false);
        }
    }
    
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        // Navigation controls are visible only to the master client, or to everyone on a
        // local-only node.
        controlsRect.gameObject.SetActive(localOnly || PhotonNetwork.IsMasterClient);
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        if(localOnly)
            return;
        if(IsFollower)
            return;
        // Only the master sends the current page, and only to the joining player, so that player's
        // view matches the room.
        if(PhotonNetwork.IsMasterClient)
        {
            photonView.SendTelegram("pdf_page_change", newPlayer, CurrentPdfPage);
        }
    }

    public void OnDestroy()
    {
        _pdfDocument?.Dispose();
        _pdfDocument = null;
        _lastPdfPage = null;
        PdfPageCache.Clear();
        PdfPageHistory.Clear();
    }

    public void LazyRegister()
    {
        // Both the broadcast from CallChangePdfPage and the one-off message sent to late joiners
        // arrive here.
        Telegram.Register("pdf_page_change", photonView, (Action<int>) ChangePdfPage);
    }

    private async void StartDownload()
    {
        if(string.IsNullOrEmpty(pdfUrl))
        {
            SetBufferAnim(false);
            return;
        }

        string selectedLanguage = GetLanguageBasedURL(VXRLTranslationHandler.SelectedLanguage);
        string defaultLanguage = GetLanguageBasedURL(VXRLTranslationRuntimeData.Database?.GetDefaultLanguageId());
        // Candidates are tried in this order, and the first one that exists wins.
        string[] sourceUrls = { selectedLanguage, defaultLanguage, pdfUrl };
        string resolvedPdfUrl = string.Empty;
        bool resolved = false;

        foreach(string sourceUrl in sourceUrls)
        {
            resolvedPdfUrl = OfflineModuleMediaCache.ResolveOfflineMediaUrlForCurrentModule(sourceUrl);
            if(await VXRLMenuAssetRetriever.FileExistsAsync(resolvedPdfUrl))
            {
                resolved = true;
                break;
            }

            Debug.LogError($"Pdf file does not exist at {resolvedPdfUrl}");
        }

        // If no candidate exists, the buffer animation is left running and no document is created.
        if(!resolved)
            return;

        // From here until the request finishes, page changes only record the wanted page instead
        // of rendering.
        _isLoading = true;

        using(PDFWebRequest www = new PDFWebRequest(resolvedPdfUrl))
        {
            UnityWebRequestAsyncOperation asyncOperation = www.SendWebRequest();
            
            while(!asyncOperation.isDone)
                await Awaitable.NextFrameAsync();
            
            _isLoading = false;
            
            if(www.result == UnityWebRequest.Result.Success)
            {
                int pageToLoad = 0;
                // Opens the page received or pressed during the download, for example page 3 sent
                // by the master to a late joiner, rather than page 0.
                if(_lastPdfPage is not null)
                    pageToLoad = _lastPdfPage.Value;
                
                _pdfDocument = new PDFDocument(www.bytes);
                CurrentPdfPage = pageToLoad;
                ChangePdfPage(pageToLoad);
                SetBufferAnim(false);
            }
            else
            {
                Debug.LogError("Error loading pdf: " + www.error);
            }
        }
    }

    /// <summary>
    /// On a networked node nothing changes locally yet: the page changes when the telegram comes
    /// back to this client with RpcTarget.All.
    /// </summary>
    private void CallChangePdfPage(int incomingPage)
    {
        if(localOnly)
        {
            ChangePdfPage(incomingPage);
        }
        else
        {
            photonView.SendTelegram("pdf_page_change", RpcTarget.All, incomingPage);
        }
    }

    private void ChangePdfPage(int incomingPage)
    {
        // A follower only mirrors the leader. If the leader has not cached the page, the page text
        // updates but the old texture stays.
        if(IsFollower)
        {
            if(leader != null && leader._pdfDocument != null)
            {
                int totalPageCount = leader._pdfDocument.GetPageCount();
                SetPageText(incomingPage, totalPageCount);
                if(leader.PdfPageCache.TryGetValue(incomingPage, out Texture2D t))
                {
                    SetTexture(t);
                }
            }
            return;
        }

        CurrentPdfPage = incomingPage;
        // If the document is not loaded yet, the page is remembered and rendering waits until
        // StartDownload finishes.
        if(_isLoading || _pdfDocument == null)
        {
            _lastPdfPage = incomingPage;
            return;
        }
        int pdfPageCount = _pdfDocument?.GetPageCount() ?? 0;
        SetPageText(CurrentPdfPage, pdfPageCount);
        if(!PdfPageCache.ContainsKey(CurrentPdfPage))
        {
            // Renders at scale 1, so the texture size equals the page size that PDFRenderer
            // reports.
            PDFPage page = _pdfDocument.GetPage(CurrentPdfPage);

            Vector2 sizeVector2 = page.GetPageSize(1f);

            int width  = (int) sizeVector2.x;
            int height = (int) sizeVector2.y;

            Texture2D tmp = _pdfDocument.Renderer.RenderPageToTexture(page, width, height);
            // The rendered result is copied into a mipmapped RGBA32 texture so the trilinear and
            // anisotropic settings below have mip levels to use. The temporary texture is then
            // destroyed.
            Texture2D image = new Texture2D(tmp.width, tmp.height, TextureFormat.RGBA32, true);

            Graphics.ConvertTexture(tmp, image);
            Destroy(tmp);
            
            image.filterMode       = FilterMode.Trilinear;
            image.anisoLevel       = 8;
            image.mipMapBias       = -0.5f;
            PdfPageCache[CurrentPdfPage] = image;
            PdfPageHistory.Enqueue(CurrentPdfPage);

            // Only newly rendered pages are queued, so eviction follows first-render order. After
            // pages 0 to 5 are viewed, the sixth entry pushes out page 0, and its texture is
            // destroyed.
            if(PdfPageHistory.Count > MaxPdfPages)
            {
                int i = PdfPageHistory.Dequeue();
                if(PdfPageCache
                   .TryGetValue(i, out Texture2D t))
                {
                    Destroy(t);
                    PdfPageCache.Remove(i);
                }
            }
        }

        SetTexture(PdfPageCache[CurrentPdfPage]);
        // Followers are updated only after the page is cached, so their cache lookup succeeds.
        NotifyFollowersPageChange(incomingPage);
    }

    public void SetPageText(int curr, int ttl)
    {
        // A total of 0 clears the text. Otherwise the zero-based index is shown one-based: index 2
        // of 10 pages shows "3/10".
        if(ttl == 0)
        {
            pdfPageNumberText.text = string.Empty;
            return;
        }
        pdfPageNumberText.text = $"{curr+1}/{ttl}";
    }

    public void SetTexture(Texture2D texture)
    {
        pdfDisplay.texture = texture;
    }

    public void PreviousPdfPage()
    {
        if(IsFollower)
        {
            leader.PreviousPdfPage();
            return;
        }
        // Stops at the first page. NextPdfPage below stops at the last page, which is the page
        // count minus one.
        if(CurrentPdfPage <= 0)
            return;
        CallChangePdfPage(CurrentPdfPage - 1);
    }

    public void NextPdfPage()
    {
        if(IsFollower)
        {
            leader.NextPdfPage();
            return;
        }
        if(CurrentPdfPage >= _pdfDocument.GetPageCount() - 1)
            return;
        CallChangePdfPage(CurrentPdfPage + 1);
    }

    public void FirstPdfPage()
    {

        if(IsFollower)
        {
            leader.FirstPdfPage();
            return;
        }

        CallChangePdfPage(0);
    }

    public void LastPdfPage()
    {
        if(IsFollower)
        {
            leader.LastPdfPage();
            return;
        }
        CallChangePdfPage(_pdfDocument.GetPageCount() - 1);
    }
    
    private void SetBufferAnim(bool on)
    {
        if(bufferAnim.activeSelf != on)
            bufferAnim.SetActive(on);
    }

    /// <summary>
    /// Having a leader is what makes this node a follower. A null value turns it back into a normal
    /// node.
    /// </summary>
    public void SetLeader(PDFNodeManager newLeader)
    {
        this.leader = newLeader;
    }

    public void AddFollower(PDFNodeManager follower)
    {
        // Duplicates are ignored, so one follower never receives the same page change twice.
        if(!followers.Contains(follower))
            followers.Add(follower);
    }

    public void RemoveFollower(PDFNodeManager follower)
    {
        followers.Remove(follower);
    }

    private void NotifyFollowersPageChange(int page)
    {
        foreach(var follower in followers)
        {
            // Followers destroyed since they were added are skipped.
            if(follower != null)
                follower.ChangePdfPage(page);
        }
    }
    
    public override void OnLanguageChanged(string language)
    {
        OnDestroy(); // Destroy old PDFs
        Start(); // Load the PDF for the new language
    }
    
    /// <summary>
    /// Inserts the language id as a folder just before the file name. With "docs/manual.pdf" and a
    /// resolved id "de", the result is "docs/de/manual.pdf". It returns `pdfUrl` unchanged when the
    /// id does not resolve or the URL has no slash.
    /// </summary>
    public string GetLanguageBasedURL(string languageId)
    {
        if(string.IsNullOrEmpty(pdfUrl))
            return pdfUrl;

        string resolvedLanguageId =
            VXRLTranslationDatabase.ResolveLanguageId(languageId);
        if(string.IsNullOrEmpty(resolvedLanguageId))
            return pdfUrl;

        int lastSlash = pdfUrl.LastIndexOf('/');
        if(lastSlash < 0)
            return pdfUrl;

        return pdfUrl.Insert(
            lastSlash + 1, $"{resolvedLanguageId}/");
    }
}
