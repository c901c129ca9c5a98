/*
 * Displays one course card. Populate stores the Data and fills the title, creator and lesson count
 * texts, while the two images are set separately through SetThumbnail and
 * SetCreatorProfilePicture. The stored Data is what the click handlers pass to CatalogManager to
 * open the course or creator page, so they act on whatever Populate last received, or on default
 * values after Clear.
 */
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using AIPlayer;

public class CourseEntry : MonoBehaviour
{
    /// <summary>
    /// A value type, so GetData hands out a copy and changing it does not alter the card.
    /// </summary>
    public struct Data
    {
        public string Id;
        public string Title;
        public string Creator;
        public string CreatorId;
        public string CreatorPfp;
        public int LessonCount;
        public string ImageUrl;
        public bool IsVxr;
    }

    [Header("Visuals")]
    [SerializeField] private RawImage thumbnailRawImage;
    [SerializeField] private RawImage creatorProfilePicture;
    [SerializeField] private GameObject hoverImage;

    [Header("Text")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro creatorText;
    [SerializeField] private RTLTextMeshPro lessonCountText;

    private Data _data;

    /// <summary>
    /// Called to set all fields of this entry.
    /// </summary>
    public void Populate(Data data)
    {
        // Stored before any text is set, so the click handlers see the new data even when a text
        // field is unassigned.
        _data = data;
        if (titleText != null)
        {
            titleText.text = TextUtility.StripEmojis(data.Title) ?? string.Empty;
        }

        if (creatorText != null)
        {
            creatorText.text = data.Creator ?? string.Empty;
        }

        if (lessonCountText != null)
        {
            // Shown as a plain number, e.g. a count of 0 displays "0".
            lessonCountText.text = data.LessonCount.ToString();
        }
    }

    /// <summary>
    /// Assign the thumbnail image to the RawImage.
    /// </summary>
    public void SetThumbnail(Texture2D texture)
    {
        if (thumbnailRawImage != null)
        {
            thumbnailRawImage.texture = texture;
            // A null texture disables the RawImage instead of drawing it empty.
            thumbnailRawImage.enabled = texture != null;
        }
    }

    /// <summary>
    /// Assign the creator's profile image.
    /// </summary>
    public void SetCreatorProfilePicture(Texture2D texture)
    {
        if (creatorProfilePicture != null)
        {
            creatorProfilePicture.texture = texture;
            creatorProfilePicture.enabled = texture != null;
        }
    }

    /// <summary>
    /// Resets all visuals (in case of disposal or loading new data).
    /// </summary>
    public void Clear()
    {
        if (titleText != null)
        {
            titleText.text = string.Empty;
        }

        if (creatorText != null)
        {
            creatorText.text = string.Empty;
        }
        if (lessonCountText != null)
        {
            lessonCountText.text = string.Empty;
        }

        SetThumbnail(null);
        SetCreatorProfilePicture(null);
        // After this, Id and CreatorId are null, so OpenUserDescriptionPage does nothing, while
        // OpenCourseDescriptionPage still forwards the null values to CatalogManager.
        _data = default;
    }

    public void OpenCourseDescriptionPage()
    {
        if (CatalogManager.Instance != null)
        {
            CatalogManager.Instance.OpenCourseDescriptionPage(_data.Id, _data.Creator, _data.CreatorId, _data.CreatorPfp);
        }

        // The hover image is hidden even when no CatalogManager instance exists.
        if (hoverImage != null)
        {
            hoverImage.SetActive(false);
        }
    }

    public void OpenUserDescriptionPage()
    {
        if (CatalogManager.Instance != null && !string.IsNullOrEmpty(_data.CreatorId))
        {
            CatalogManager.Instance.OpenUserDescriptionPage(_data.CreatorId);
        }

        if (hoverImage != null)
        {
            hoverImage.SetActive(false);
        }
    }

    public Data GetData()
    {
        return _data;
    }
}
