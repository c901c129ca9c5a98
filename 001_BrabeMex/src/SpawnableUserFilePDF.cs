using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

/// <summary>
/// Handles the logic for displaying and paginating PDFs you import into the
/// world
/// </summary>
public class SpawnableUserFilePDF : SpawnableUserFile
{
    #region Settings
    [SerializeField]
    [Range(1f, 3f)]
    private float qualityMultiplier = 2f;
    #endregion

    // cache up to 5 pages
    private readonly Dictionary<int, Sprite> pageCache = new();
    /// <summary>
    /// Pages enter the queue only when they are first rendered, so the queue holds each cached page
    /// once; evicting from its head drops the page that was rendered longest ago, not the one
    /// viewed longest ago.
    /// </summary>
    private readonly Queue<int> pageOrder = new();

    /// <summary>
    /// Reference to the logic handling the canvas-related logic in this
    /// prefab; handles ordering things in the world space so the canvas is
    /// flush against the floor according to page size
    /// </summary>
    public RectTransform canvas;
    /// <summary>
    /// Preloaded SpriteRenderer, when PDF is still loading
    /// </summary>
    public SpriteRenderer xSpriteRenderer;
    /// <summary>
    /// The SpriteRenderer that handles the logic for displaying PDFs
    /// </summary>
    public SpriteRenderer dlSpriteRenderer;
    /// <summary>
    /// The text containing the page number and total page count
    /// </summary>
    public TextMeshProUGUI pageNumberText;

    private PDFDocument pdf;
    private int pdfPageCount;

    // when the page number changes (but there might not be an image loaded), we
    // call this event
    public System.Action eventPageChange;

    /// <summary>
    /// Index of the PDF, 0 to n - 1
    /// </summary>
    public int CurrentIndex
    {
        get;
        private set;
    }

    /// <summary>
    /// How many pages this PDF has; n
    /// </summary>
    public int PageCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Downloads the PDF and shows its first page
    /// </summary>
    /// <param name="fileURL"></param>
    /// <param name="mimeType"></param>
    /// <returns></returns>
    protected override async Task StartDownload(string fileURL,
        string mimeType)
    {
        // this method downloads the file
        await base.StartDownload(fileURL, mimeType);


        using var www = new PDFWebRequest(fileURL);

        var asyncOperation = www.SendWebRequest();

        while (!asyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (www.result == UnityWebRequest.Result.Success)
        {
            // From here on pdf is non-null and pdfPageCount is set, which the clamping in
            // GoToPageNumber and the guard in StreamRead rely on.
            this.pdf = new PDFDocument(www.bytes);
            this.pdfPageCount = this.pdf.GetPageCount();
            this.PageCount = this.pdfPageCount;

            // Showing page 0 right after loading also hides the placeholder sprite, because the
            // first UpdateImage sees no sprite yet and takes the resize path.
            this.GoToPageNumber(0);
        }
        else
        {
            Debug.LogError("Error loading the image: " + www.error);

            this.dlSpriteRenderer.gameObject.SetActive(false);
            this.xSpriteRenderer.gameObject.SetActive(false);

            // On failure both renderers are hidden and the backup prefab is shown in their place,
            // parented to this object so it moves and is destroyed with it.
            var go = Instantiate(CreatorSpace.CreatorRoomObjectSpawner.Instance
                .backupPrefab, this.transform);
        }
    }

    /// <summary>
    /// Handles the logic to display the PDF's previous page
    /// </summary>
    public void LeftArrow()
    {
        this.GoToPageNumber(this.CurrentIndex - 1);
    }

    /// <summary>
    /// Handles the logic to display the PDF's next page
    /// </summary>
    public void RightArrow()
    {
        this.GoToPageNumber(this.CurrentIndex + 1);
    }

    /// <summary>
    /// Handles the logic to display the PDF's first page
    /// </summary>
    public void FarLeftArrow()
    {
        this.GoToPageNumber(0);
    }

    /// <summary>
    /// Handles the logic to display the PDF's final page
    /// </summary>
    public void FarRightArrow()
    {
        // With no PDF loaded this passes -1, which GoToPageNumber clamps to 0.
        this.GoToPageNumber(this.pdfPageCount - 1);
    }

    /// <summary>
    /// Handles the logic to go to a specific page number
    /// </summary>
    /// <param name="page"></param>
    public void GoToPageNumber(int page)
    {
        // handles the clamping logic of page numbers
        if (this.pdf == null || this.pdfPageCount == 0)
        {
            // Without a loaded PDF every request lands on index 0, so CurrentIndex stays in range
            // for when a document arrives.
            this.CurrentIndex = 0;
        }
        else if (page <= 0)
        {
            this.CurrentIndex = 0;
        }
        else if (page >= this.pdfPageCount)
        {
            this.CurrentIndex = this.pdfPageCount - 1;
        }
        else
        {
            this.CurrentIndex = page;
        }

        // UpdateImage runs even when the index does not change, so the page text and
        // eventPageChange still refresh.
        this.UpdateImage();
    }

    /// <summary>
    /// Updates the page number text contents
    /// </summary>
    private void UpdatePageNumbers()
    {
        if (this.pdf == null || this.pdfPageCount == 0)
        {
            this.pageNumberText.text = string.Empty;
        }
        else
        {
            this.pageNumberText.text = string.Format("{0}/{1}",
                this.CurrentIndex + 1, this.pdfPageCount);
        }

        // Fires on every page-number update, including while no PDF is loaded and the text is
        // empty.
        this.eventPageChange?.Invoke();
    }

    /// <summary>
    /// Logic that updates the PDF's image, and if the page size is different,
    /// updates the transform scale values so the PDF "looks" consistent across
    /// every page
    /// </summary>
    private void UpdateImage()
    {
        // if pdf is not loaded, update the page numbers and early exit
        if ((this.pdf == null) || (this.pdfPageCount == 0))
        {
            this.UpdatePageNumbers();
            return;
        }

        if (!this.pageCache.ContainsKey(this.CurrentIndex))
        {
            var page = this.pdf.GetPage(this.CurrentIndex);
            // Render size is the page size scaled by qualityMultiplier; with a multiplier of 2, a
            // 600x800 page renders to a 1200x1600 texture.
            var rt = pdf.Renderer.RenderPageToTexture(page,
                (int)page.GetPageSize(this.qualityMultiplier).x,
                (int)page.GetPageSize(this.qualityMultiplier).y);

            var readableTexture = new Texture2D(rt.width, rt.height,
                TextureFormat.RGBA32, true);

            // The RenderTexture is copied into a Texture2D with mipmaps so the sprite keeps its
            // own texture once rt is destroyed.
            Graphics.ConvertTexture(rt, readableTexture);

            Destroy(rt); // Don't forget to release the texture, or your app will leak a lot of memory.

            this.pageCache[this.CurrentIndex] = Sprite.Create(readableTexture,
                new Rect(0, 0, readableTexture.width, readableTexture.height),
                new Vector2(0.5f, 0.5f));

            this.pageOrder.Enqueue(this.CurrentIndex);

            // Past five cached pages the oldest is removed. The page just added goes to the tail,
            // so the page shown next is never the one evicted.
            if (this.pageOrder.Count > 5)
            {
                // removes oldest
                var idx = this.pageOrder.Dequeue();

                if (this.pageCache.ContainsKey(idx))
                {
                    // The texture and the sprite are each destroyed explicitly, since dropping
                    // them from the dictionary does not free them.
                    Destroy(this.pageCache[idx].texture);
                    Destroy(this.pageCache[idx]);
                    this.pageCache.Remove(idx);
                }
                
            }
        }
        
        // The sprite is scaled down by 3 times the quality multiplier, so rendering at a higher
        // resolution does not make the board larger in the world; with 2, the scale is 1/6.
        var FRACTION_OF_BOARD = 3f * this.qualityMultiplier;
        
        // update dl sprite renderer
        var changeSize = this.dlSpriteRenderer.sprite == null
            || this.dlSpriteRenderer.transform.localScale != Vector3.one / FRACTION_OF_BOARD;
        this.dlSpriteRenderer.sprite = this.pageCache[this.CurrentIndex];
        // Moves the canvas down by half the scaled sprite height so it sits against the bottom
        // edge of the page; a 10-unit-tall sprite at 1/6 scale shifts it by about -0.83.
        this.canvas.anchoredPosition = Vector2.up
            * (this.dlSpriteRenderer.sprite.bounds.size.y / -FRACTION_OF_BOARD)
            / 2f;

        // update page number; even if we early exit, we want this to update
        this.UpdatePageNumbers();

        // The scale and the placeholder are changed only for the first sprite, or when the scale
        // differs from the expected value.
        if (!changeSize)
        {
            return;
        }

        this.xSpriteRenderer.gameObject.SetActive(false);
        this.dlSpriteRenderer.transform.localScale = Vector3.one / FRACTION_OF_BOARD;
    }

    private void OnDestroy()
    {
        // Every cached page also sits in pageOrder, so draining the queue frees every cached
        // texture and sprite.
        while (this.pageOrder.Count > 0)
        {
            var idx = this.pageOrder.Dequeue();

            if (this.pageCache.ContainsKey(idx))
            {
                Destroy(this.pageCache[idx].texture);
                Destroy(this.pageCache[idx]);
                this.pageCache.Remove(idx);
            }

        }
    }

    public override object[] StreamWrite()
    {
        // just adds the current page's index to the end of the streaming data
        var data = base.StreamWrite();
        var newData = new object[data.Length + 1];
        data.CopyTo(newData, 0);

        // index is 0-indexed
        newData[data.Length] = this.CurrentIndex;

        return newData;
    }

    // should set current index to this value
    public override void StreamRead(object[] data)
    {
        // first part of data is url and mime type, in the base's own methods
        base.StreamRead(data);

        // just exit if there's not enough data
        if (data == null || data.Length <= 0)
        {
            return;
        }

        // only do this if there is data from the base object, plus one
        if (data.Length <= 2)
        {
            // Needs at least three entries, two from the base plus the index.
            return;
        }

        // the current index is stored there
        if (data[2] is not int currIdx)
        {
            return;
        }

        // early exit if pdf isn't there, or the index doesn't change
        if ((this.pdf == null)
            || (this.pdfPageCount <= 0)
            || (currIdx == this.CurrentIndex))
        {
            return;
        }

        // set the index, update the image
        this.GoToPageNumber(currIdx);
    }

}
