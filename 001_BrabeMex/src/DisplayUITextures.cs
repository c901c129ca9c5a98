/*
 * Shows a Texture2D on the attached RawImage, which stays hidden until a texture is first
 * displayed. PassTexture stages a texture and UpdateDisplayImageWithCurrentTexture shows it later,
 * while SetAndEnableTextureLocal does both at once. DisableRawImage hides a second RawImage and
 * shows this one.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayUITextures : MonoBehaviour
{
    // Start is called before the first frame update
    public Texture2D currentTexture { get; set; }
    private RawImage rawImage;
    /// <summary>
    /// Set once the RawImage has been enabled for a texture. After that, the display methods only
    /// swap the texture.
    /// </summary>
    private bool isImagePopulated = false;
    public RawImage otherRawImage;
    void Start()
    {
        rawImage = GetComponent<RawImage>();
        if (rawImage.enabled)
        {
            rawImage.enabled = false;
        }
    }

    public void UpdateDisplayImageWithCurrentTexture()
    {
        if (!isImagePopulated)
        {
            rawImage.enabled = true;
            isImagePopulated = true;
        }

        rawImage.texture = currentTexture;
    }

    public void PassTexture(Texture2D texture)
    {
        currentTexture = texture;
    }

    public void SetAndEnableTextureLocal(Texture2D texture)
    {
        if (!isImagePopulated)
        {
            rawImage.enabled = true;
            isImagePopulated = true;
        }
        currentTexture = texture;
        rawImage.texture = currentTexture;
    }

    public void DisableRawImage()
    {
        if (otherRawImage.enabled)
        {
            otherRawImage.enabled = false;
        }

        rawImage.enabled = true;

    }
}
