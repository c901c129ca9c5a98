/*
 * Renders a 128x128 preview of each listed scale object through the given camera and writes it as
 * a PNG into the project's thumbnail folder, run from an inspector button. Objects that already
 * have a thumbnail texture are skipped.
 */
using UnityEngine;
using NaughtyAttributes;
using System.IO;

public class GenerateThumbnails : MonoBehaviour
{
    [SerializeField]
    private Camera cam;

    [SerializeField]
    private AlgebraScaleObject[] objects;

    [Button]
    private void GenerateButton()
    {
        foreach(AlgebraScaleObject obj in objects)
        {
            Generate(obj);
        }
    }

    private void Generate(AlgebraScaleObject obj)
    {
        //If object already has a texture, skip it
        if (obj.thumbnailTexture != null)
            return;

        // The preview is kept readable so GetPixels can copy it below, with a transparent
        // background and 4x supersampling.
        RuntimePreviewGenerator.MarkTextureNonReadable = false;
        RuntimePreviewGenerator.BackgroundColor = Color.clear;
        RuntimePreviewGenerator.RenderSupersampling = 4;
        RuntimePreviewGenerator.PreviewRenderCamera = cam;
        Texture2D tex = RuntimePreviewGenerator.GenerateModelPreview(obj.gameObject.transform, 128, 128, true, true);
        tex.Apply();

        if (tex != null)
        {
            //Apply gamma changes
            Texture2D new_ = new Texture2D(tex.width, tex.height);
            new_.SetPixels(tex.GetPixels());
            new_.Apply();

            byte[] pngTex = new_.EncodeToPNG();
            DestroyImmediate(new_);
            // The file is named after the object, so running again replaces the earlier PNG.
            File.WriteAllBytes("Assets/BrabeMex/Art/Algebra Scales/Textures/ObjectThumbnails/" + obj.name + "_thumbnail.png", pngTex);
        }

        // The preview texture is destroyed whether or not a file was written.
        DestroyImmediate(tex);
    }
}
