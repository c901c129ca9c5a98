/*
 * Shows one video's title and thumbnail in a scrolling list, loading the picture through the
 * shared image cache at MenuManager_FieldTripsVTT.Instance.Images. SetThumbnail or
 * ForceThumbnailImage queues the image. Visibility calls through SetShouldShowPicture decide
 * whether the texture is kept, and Update swaps the placeholder for the cached texture once it is
 * available. The cache key comes from ThumbnailURL, which must match between queuing, lookup and
 * release.
 */
using TMPro;
using UnityEngine;
using BrabeMex.Startup;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// A basic container script that stores information about VideoVTT,
/// and contains utility functions that work with a ScrollVisibilityCell.
/// </summary>

public class VideoThumbnailVTT : MonoBehaviour {
    public RawImage thumbnail;
    public VideoVTT video;
    public TextMeshProUGUI title;
    public TextMeshProUGUI titleArabic;
    public bool useHQTexture = false;

    public ScrollVisibilityCell visibilityCell;
    
    (bool forced, int browserCode, string id) _forcedThumnail;
    bool _shouldHavePicture = false;

    /// <summary>
    /// Builds the "folder/id" key the image cache resolves; a 2D video "abc" at low quality gives
    /// "2D-Video-Thumbnails-Low/abc". The key is empty when there is neither a forced image nor a
    /// video.
    /// </summary>
    private string ThumbnailURL {
        get {
            if (_forcedThumnail.forced is false && video is null)
                return "";

            int browserCode = _forcedThumnail.forced ? _forcedThumnail.browserCode : video.browserCode;
            string id = _forcedThumnail.forced ? _forcedThumnail.id : video.id;

            return ((browserCode == (int)VideoDatabaseManagerVTT.GTTBrowser.TwoDVideo)
                    ? "2D-Video-Thumbnails-" : "360-Video-Thumbnails-") +
                    (useHQTexture ? "High" : "Low") + "/" + id;
        }
    }

    public Texture2D ThumbnailImage {
        get {
            // Returns a cached texture if there is one, otherwise asks the cache to retain a
            // downloaded one, otherwise returns the shared placeholder.
            if (MenuManager_FieldTripsVTT.Instance.Images.CachedTextures.TryGetValue(ThumbnailURL, out var texture))
                return texture;

            if (MenuManager_FieldTripsVTT.Instance.Images.CacheImage(ThumbnailURL))
                return MenuManager_FieldTripsVTT.Instance.Images.CachedTextures[ThumbnailURL];
                
            return MenuManager_FieldTripsVTT.Instance.Images.noImageFound;
        }
    }

    public bool ShouldHavePicture {
        get => _shouldHavePicture;
        // Setting it to false releases the texture from the cache, so off-screen cells do not keep
        // it.
        set {
            _shouldHavePicture = value;
            if (value is false)
                MenuManager_FieldTripsVTT.Instance.Images.UnCacheImage(ThumbnailURL);
        }
    }

    public void SetVisibilityManager(ScrollVisibilityManager visibilityManager){
        if (visibilityCell)
            visibilityCell.SetManager(visibilityManager);
    }

    public void SetThumbnail() {
        if (MenuManager_FieldTripsVTT.Instance.Language == "Arabic") {
            titleArabic.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id);
            titleArabic.gameObject.SetActive(true);
            title.gameObject.SetActive(false);
        }
        else {
            title.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id);
            title.gameObject.SetActive(true);
            titleArabic.gameObject.SetActive(false);
        }

        // This only queues the download; Update assigns the texture later.
        MenuManager_FieldTripsVTT.Instance.Images.AddToQueue(ThumbnailURL);
    }

    public void ForceThumbnailImage(int browserCode, string id){
        _forcedThumnail = (true, browserCode, id);
        MenuManager_FieldTripsVTT.Instance.Images.AddToQueue(ThumbnailURL);
    }

    public void UpdateTitleLanguage() {
        if (MenuManager_FieldTripsVTT.Instance.Language == "Arabic") {
            titleArabic.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id);
            titleArabic.gameObject.SetActive(true);
            title.gameObject.SetActive(false);
        }
        else {
            title.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id);
            title.gameObject.SetActive(true);
            titleArabic.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The 2D flag comes from the tags text containing "2D", not from browserCode.
    /// </summary>
    public void SetDescriptionPageInfo() {
        VideoDescriptionPage.Instance.SetPageInfo(
            MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoTitle(video.id),
            MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageVideoDescription(video.id),
            video.runTime, video.id, video.tags.Contains("2D"), video.browserCode, true, thumbnail.texture
        );
    }

    /// <summary>
    /// Seconds until the next unconditional reload; reset to 2 whenever a texture is assigned or
    /// cleared.
    /// </summary>
    float imageCooldown;
    void Update() {
        if (string.IsNullOrEmpty(ThumbnailURL)) return;

        var noImage = MenuManager_FieldTripsVTT.Instance.Images.noImageFound;

        // Hidden cells show the placeholder and restart the cooldown.
        if (ShouldHavePicture is false) {
            if (thumbnail.texture != noImage) {
                thumbnail.texture = noImage;
                imageCooldown = 2;
            }
            return;
        }

        // While the cooldown runs, the placeholder is replaced only by a real texture. Once it
        // expires, the result is assigned even if it is the placeholder, which starts the cooldown
        // again.
        if (thumbnail.texture == null || thumbnail.texture == noImage) {
            if (imageCooldown > 0) {
                imageCooldown -= Time.deltaTime;
                
                var image = ThumbnailImage;
                if (image == noImage)
                    return;
                
                thumbnail.texture = image;
                imageCooldown = 2;
            } else {
                thumbnail.texture = ThumbnailImage;
                imageCooldown = 2;
            }
        }
    }

    public void SetShouldShowPicture(bool value) { 
        // Does nothing while there is no key, since there is no cache entry to release.
        if (string.IsNullOrEmpty(ThumbnailURL)) return;

        ShouldHavePicture = value;
        if (value is false)
            thumbnail.texture = MenuManager_FieldTripsVTT.Instance.Images.noImageFound;
    }
}
