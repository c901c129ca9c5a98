/*
 * Strips an [image=name] tag from question text and shows the named picture on the assigned
 * displays, downloaded from an images folder beside the quiz's source file. Each call first hides
 * the displays and destroys the last downloaded texture, so a question without a tag leaves no
 * picture behind. The download runs without blocking, and the displays are shown only once a
 * readable texture arrives.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.QuizSystem;

public class QuizImageHandler : MonoBehaviour
{
    public QuizSelect quizSelect;
    public GameObject[] imageDisplays;
    public AspectRatioFitter[] aspectRatioFitters;
    public RawImage[] images;

    /// <summary>
    /// The texture on show; it is destroyed at the next HandleImage call and when the component is
    /// destroyed.
    /// </summary>
    private Texture2D _cachedTexture;

    public string HandleImage(string questionText)
    {
        string newText = questionText;

        foreach (GameObject imageDisplay in imageDisplays)
        {
            imageDisplay.SetActive(false);
        }

        OnDestroy();
        
        if (quizSelect == null) return newText;
        // Images are looked for only when the quiz came from a source file with a non-empty URL;
        // otherwise the text is returned unchanged, tag included.
        if (quizSelect.listSource != QuizSelect.ListSource.SourceFile) return newText;
        
        if (string.IsNullOrEmpty(quizSelect.sourceFileUrl)) return newText;

        Match imageMatch = Regex.Match(newText, @"\[image=(.*?)\]");

        if (!imageMatch.Success) return newText;
        // Remove the [image=] tag from the final text
        newText = Regex.Replace(newText, @"\[image=.*?\]", "").Trim();

        // Construct the image path
        string baseUrl = NorveVikLinks.BrabeMexBlob + "/" + quizSelect.sourceFileUrl;
        // The image folder sits next to the source file: with sourceFileUrl "quizzes/a.json" the
        // path is the blob base plus "/quizzes/images/" plus the tag's name.
        string lastSlashTest = baseUrl;
        int lastSlash = lastSlashTest.LastIndexOf('/');
        string basePath = baseUrl.Substring(0, lastSlash);
        string imageFileName = imageMatch.Groups[1].Value;
        string imagePath = basePath + "/images/" + imageFileName;

        InternalHandleImage(imagePath);

        return newText;
    }

    /// <summary>
    /// HandleImage does not await this, so the question text is shown first and the picture appears
    /// later. A null or unreadable texture leaves the displays hidden.
    /// </summary>
    private async void InternalHandleImage(string path)
    {
        Texture2D texture = await VXRLMenuAssetRetriever.DownloadTexture(path);
        if (texture == null) return;

        if (texture != null && !texture.isReadable) return;
        
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 8;
        texture.mipMapBias = -0.5f;

        _cachedTexture = texture;

        foreach (AspectRatioFitter x in aspectRatioFitters)
        {
            // Width over height, e.g. 1920 by 1080 gives about 1.78, so the fitters keep the
            // picture's shape.
            x.aspectRatio = (float)_cachedTexture.width / _cachedTexture.height;
        }

        foreach (GameObject imageDisplay in imageDisplays)
        {
            imageDisplay.SetActive(true);
        }

        foreach (RawImage image in images)
        {
            image.texture = _cachedTexture;
        }
    }

    public void OnDestroy()
    {
        if (_cachedTexture != null) Destroy(_cachedTexture);
    }
}
