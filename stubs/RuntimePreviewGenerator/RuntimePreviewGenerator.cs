// Stands in for the Runtime Preview Generator asset (a renderer): it keeps its settings, and a model preview is a
// blank texture of the asked size in the background colour, since nothing is drawn here.
using UnityEngine;

public static class RuntimePreviewGenerator
{
    public static bool MarkTextureNonReadable = true;
    public static Color BackgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    public static int RenderSupersampling = 1;
    public static Camera PreviewRenderCamera;

    public static Texture2D GenerateModelPreview(Transform model, int width = 64, int height = 64, bool shouldCloneModel = false, bool shouldIgnoreParticleSystems = true)
    {
        Texture2D texture = new Texture2D(width, height);
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = BackgroundColor;
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}
