/*
 * Displays one catalog entry card. Populate copies a Data record into the public id fields and
 * into the title, creator and rating texts, and keeps the record so the open-page actions can
 * forward its rating. The thumbnail and creator picture are not loaded here; callers pass textures
 * in through SetThumbnail and SetCreator.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExperienceEntry : MonoBehaviour {
    //VISUALS
    [Header("Visuals")]
    [SerializeField] private RawImage thumbnailRawImage;
    [SerializeField] private RawImage creatorProfilePicture;
    [SerializeField] private GameObject hoverImage;

    //TEXT
    [Header("Text")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro creatorText;
    [SerializeField] private RTLTextMeshPro ratingText;
    private string descriptionText;
    /// <summary>
    /// Kept alongside the image so that GetCreatorProfileTexture can hand the same texture
    /// elsewhere.
    /// </summary>
    private Texture2D creatorProfileTexture;

    //DATA (OPTIONAL)
    [Header("Data (Optional)")]
    public string lessonId;
    public string imageUrl;
    public string creatorId;
    public bool isFeatured;
    public bool isVxr;
    /// <summary>
    /// Last record given to Populate; Clear resets it to default, which means null strings and a
    /// zero rating.
    /// </summary>
    private Data _data;


    //METHODS
    public void SetTitle(string value) {
        if (titleText != null) {
            titleText.text = value ?? string.Empty;
        }
    }

    /// <summary>
    /// The picture object is enabled and shown even when profileTexture is null.
    /// </summary>
    public void SetCreator(string value, Texture2D profileTexture = null) {
        creatorProfileTexture = profileTexture;
        if (creatorText != null) {
            creatorText.text = value ?? string.Empty;
        }
        if (creatorProfilePicture != null) {
            creatorProfilePicture.texture = profileTexture;
            creatorProfilePicture.enabled = true;
            creatorProfilePicture.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// !(rating &gt; 0f) also catches NaN. Example: 3.5 with 8 shows "3.5 (8)", while 3.5 with 0 or
    /// null shows the placeholder.
    /// </summary>
    public void SetRating(float rating, int? count = null) {
        if (ratingText == null) {
            return;
        }

        bool hasCount = count.HasValue && count.Value > 0;
        if (!(rating > 0f) || !hasCount) {
            ratingText.text = "-- (-)";
            return;
        }

        ratingText.text = $"{rating:0.0} ({count.Value})";
    }

    public void SetDescription(string value) {
        descriptionText = value ?? string.Empty;
    }

    public void SetThumbnail(Texture2D texture) {
        if (thumbnailRawImage != null) {
            thumbnailRawImage.texture = texture;
            thumbnailRawImage.enabled = texture != null;
        }
    }

    /// <summary>
    /// Resets through the same setters, so the texts read empty, the rating shows its placeholder
    /// and the thumbnail is hidden.
    /// </summary>
    public void Clear() {
        SetTitle(string.Empty);
        SetCreator(string.Empty, null);
        SetRating(0f, null);
        SetDescription(string.Empty);
        SetThumbnail(null);
        creatorProfileTexture = null;
        _data = default;
    }

    public struct Data {
        public string Id;
        public string Title;
        public string Creator;
        public string CreatorId;
        public float Rating;
        public int RatingCount;
        public string ImageUrl;
        public string Description;
        public bool IsFeatured;
        public bool IsVxr;
    }

    /// <summary>
    /// Calls SetCreator without a texture, so any earlier profile texture is dropped; call
    /// SetCreator again with a texture after Populate. The thumbnail is left untouched.
    /// </summary>
    public void Populate(Data data) {
        _data = data;
        lessonId = data.Id;
        imageUrl = data.ImageUrl;
        creatorId = data.CreatorId;
        isFeatured = data.IsFeatured;
        isVxr = data.IsVxr;
        SetTitle(data.Title);
        SetCreator(data.Creator);
        SetRating(data.Rating, data.RatingCount);
        SetDescription(data.Description);
    }

    public void OpenUserDescriptionPage() {
        CatalogManager.Instance.OpenUserDescriptionPage(creatorId);
        hoverImage.SetActive(false);
    }

    /// <summary>
    /// Rating and count come from the stored record, not from the text, so a card that was never
    /// populated sends zero values.
    /// </summary>
    public void OpenEntryDescriptionPage() {
        var data = GetData();
        CatalogManager.Instance.OpenEntryDescriptionPage(lessonId, data.Rating, data.RatingCount);
        hoverImage.SetActive(false);
    }

    public Data GetData() {
        return _data;
    }

    public Texture2D GetCreatorProfileTexture() {
        return creatorProfileTexture;
    }
}
