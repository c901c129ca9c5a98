/*
 * Gives the renderer a blank texture of textureSize filled with DefaultColor. ReassignTexture
 * swaps in a texture decoded from image bytes, while the texture field keeps the blank one.
 */
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class whiteboard : MonoBehaviour
{
    public Color DefaultColor = Color.white;
    public Texture2D texture;
    public Vector2 textureSize;

    private void Start()
    {
        AssignTexture();
    }

    public void AssignTexture()
    {
        Renderer renderer = GetComponent<Renderer>();

        // Fractional sizes are truncated, so 512.9 becomes 512.
        texture = new Texture2D((int)textureSize.x, (int)textureSize.y);

        texture.filterMode = FilterMode.Trilinear;
        renderer.material.mainTexture = texture;

        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                texture.SetPixel(x, y, DefaultColor);
            }
        }
        // One Apply after the loop uploads all pixels at once instead of once per pixel.
        texture.Apply();
    }

    public void ReassignTexture(byte[] IncomingBytes)
    {
        Texture2D newTexture = new Texture2D((int)textureSize.x, (int)textureSize.y);
        // LoadImage takes the decoded image's size, so textureSize only applies if decoding fails.
        newTexture.LoadImage(IncomingBytes);
        Renderer renderer = GetComponent<Renderer>();
        Texture oldTexture = renderer.material.mainTexture;
        renderer.material.mainTexture = newTexture;
        // The blank texture is kept alive because the texture field still refers to it.
        if (oldTexture != null && oldTexture != texture)
        {
            Destroy(oldTexture);
        }

    }
}
