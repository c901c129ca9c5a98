/*
 * A smaller catalog card that shows only a thumbnail, a title and a rating. Populate stores the
 * record, copies its ids into the public fields and sets the title and rating, while the thumbnail
 * arrives separately through SetThumbnail. Opening the card routes to CatalogManager's from-user
 * entry page with the stored rating.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExperienceEntryMinimal : MonoBehaviour {
    //VISUALS
    [Header("Visuals")]
    [SerializeField] private RawImage thumbnailRawImage;
    [SerializeField] private GameObject hoverImage;

    //TEXT
    [Header("Text")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro ratingText;
    private Texture2D creatorProfileTexture;

    //DATA (OPTIONAL)
    [Header("Data (Optional)")]
    public string lessonId;
    public string imageUrl;
    public string creatorId;
    public bool isFeatured;
    public bool isVxr;
    private Data _data;

    //METHODS
    public void SetTitle(string value) {
        // Emojis are removed before display, and the ?? fallback covers a null result.
        if (titleText != null) {
            titleText.text = TextUtility.StripEmojis(value) ?? string.Empty;
        }
    }

    /// <summary>
    /// Only stores the texture; this card shows no creator picture.
    /// </summary>
    public void SetCreator(Texture2D profileTexture = null) {
        creatorProfileTexture = profileTexture;
    }

    /// <summary>
    /// Same rule as the full card: the placeholder shows unless both rating and count are above
    /// zero, e.g. 4.0 with 2 gives "4.0 (2)".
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

    public void SetThumbnail(Texture2D texture) {
        if (thumbnailRawImage != null) {
            thumbnailRawImage.texture = texture;
            thumbnailRawImage.enabled = texture != null;
        }
    }

    public void Clear() {
        SetTitle(string.Empty);
        SetCreator(null);
        SetRating(0f, null);
        SetThumbnail(null);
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
    /// The creator name and description are kept only in the stored record; nothing on the card
    /// displays them.
    /// </summary>
    public void Populate(Data data) {
        _data = data;
        lessonId = data.Id;
        imageUrl = data.ImageUrl;
        creatorId = data.CreatorId;
        isFeatured = data.IsFeatured;
        isVxr = data.IsVxr;
        SetTitle(data.Title);
        SetRating(data.Rating, data.RatingCount);
    }

    public Data GetData() {
        return _data;
    }

    public void OpenEntryDescriptionPage() {
        var data = GetData();
        CatalogManager.Instance.OpenEntryDescriptionPageFromUser(lessonId, data.Rating, data.RatingCount);
        hoverImage.SetActive(false);
    }
}
