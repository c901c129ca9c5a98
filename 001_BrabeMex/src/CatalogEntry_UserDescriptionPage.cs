using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Entry inside of a catalog (a single Virtuosi item). Selecting this entry will launch into the virtuoso's description page.
/// This script is required to be on the entry directly.
/// 
/// <h2>Properties</h2>
/// <h4>Visuals</h4>    
/// - <b>Thumbnail Raw Image (RawImage)</b> -- The raw image of the entry's thumbnail image.
/// - <b>Hover Image (GameObject)</b>       -- The hover highlight, hidden when the entry is opened.
/// <h4>Text</h4>
/// - <b>Title Text (RTLTextMeshPro)</b>    -- The text for the entry's title.
/// - <b>Rating Text (RTLTextMeshPro)</b>   -- The text for the entry's rating and rating count.
/// 
/// <h2>Steps (For Creating a New Entry)</h2>
/// 1. Clone an existing entry.
/// 2. Modify the **Title Text** text item to represent the new entry.
/// 3. Select the **Thumbnail Raw Image** to be the wanted new entry thumbnail image.
/// 4. Modify the **lessonId** field to match the wanted Virtuoso ID that corresponds to the existing Virtuoso experince.
/// 5. Modify the **imageUrl** field to match the imageUrl within the asset data file.
/// 6. Modify the **creatorId** field to match the creator of the Virtuoso experience.
/// 7. Modify the **isFeatured** field to true if the wanted entry is featured, otherwise false.
/// 8. Make sure the **isVxr** field is false.
/// </summary>
public class CatalogEntry_UserDescriptionPage : MonoBehaviour
{
    [Header("Visuals")]
    [SerializeField] private RawImage thumbnailRawImage;
    [SerializeField] private GameObject hoverImage;

    [Header("Text")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro ratingText;

    private Texture2D creatorProfileTexture;

    [Header("Data (Optional)")]
    public string lessonId = null;
    public string imageUrl = null;
    public string creatorId = null;
    public bool isFeatured = false;
    public bool isVxr = false;

    public struct Data
    {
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

    private Data _data;

    public void SetTitle(string value)
    {
        // A null title shows as empty text; a missing text component skips the update silently.
        if (titleText != null) titleText.text = value ?? string.Empty;
    }

    public void SetCreator(Texture2D profileTexture = null)
    {
        creatorProfileTexture = profileTexture;
    }

    public void SetRating(float rating, int? count = null)
    {
        if (ratingText == null) return;

        // A rating is shown only when both the rating and the count are above zero, so 4.25 with
        // 12 shows "4.3 (12)".
        bool hasCount = count.HasValue && count.Value > 0;
        // The negated comparison also sends NaN to the placeholder.
        if (!(rating > 0f) || !hasCount)
        {
            ratingText.text = "-- (-)";
        }
        else
        {
            ratingText.text = $"{rating:0.0} ({count.Value})";
        }
    }

    public void SetThumbnail(Texture2D texture)
    {
        if (thumbnailRawImage != null)
        {
            thumbnailRawImage.texture = texture;
            // The image is hidden while there is no texture, so an empty entry shows no blank
            // rectangle.
            thumbnailRawImage.enabled = texture != null;
        }
    }

    public void Clear()
    {
        SetTitle(string.Empty);
        SetCreator();
        // Passing no count always produces the placeholder rating text.
        SetRating(0f);
        SetThumbnail(null);
    }

    /// <summary>
    /// Populate actions to perform when a user selected this particular catalog entry item.
    /// This will set the lessonId, imageUrl, and creatorId variables. These variables are passed to the description page of the particular virtuoso.
    /// </summary>
    /// <param name="data">Data variable that holds the wanted values for this particular catalog entry item.</param>
    public void Populate(Data data)
    {
        // Populate does not touch the thumbnail; it is set separately through SetThumbnail.
        _data = data;
        lessonId = data.Id;
        imageUrl = data.ImageUrl;
        creatorId = data.CreatorId;
        isFeatured = data.IsFeatured;
        isVxr = data.IsVxr;
        SetTitle(data.Title);
        SetRating(data.Rating, data.RatingCount);
    }

    /// <summary>
    /// Perform after this entry is clicked on. This will send the user to the described virtuoso.
    /// </summary>
    public void OpenEntryDescriptionPage()
    {
        // Only lessonId is passed on, so it must be set, either in the inspector or through
        // Populate, before the entry is selected.
        CatalogManager.Instance.OpenEntryDescriptionPageFromUser(lessonId);
        // The hover highlight is hidden here because the pointer leaving may not be reported once
        // the page opens.
        hoverImage.SetActive(false);
    }
}
