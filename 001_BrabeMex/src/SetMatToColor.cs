/*
 * Keeps every material on a chosen MeshRenderer tinted with a SimpleColorPicker's current color,
 * checking each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetMatToColor : MonoBehaviour
{
    public Color CurrentColor = Color.white;
    public MeshRenderer RendererToAlter;
    [SerializeField] private List<Material> materials = new();
    public SimpleColorPicker ColorPicker;

    void Start()
    {
        if (RendererToAlter != null)
        {
            // Fills the list with the renderer's materials, which Update then recolors.
            RendererToAlter.GetMaterials(materials);
        }
    }
    /// <summary>
    /// Retargets the renderer at runtime and reloads its materials. Passing null leaves the
    /// previously loaded materials in the list.
    /// </summary>
    public void SetRenderer(MeshRenderer Renderer)
    {
        RendererToAlter = Renderer;
        if (RendererToAlter != null)
        {
            RendererToAlter.GetMaterials(materials);
        }
    }

    void Update()
    {
        foreach (Material mat in materials)
        {
            // Assignments happen only on a mismatch, so CurrentColor changes only when some
            // material is actually recolored.
            if (mat.color != ColorPicker.CurrentColor)
            {
                mat.color = ColorPicker.CurrentColor;
                CurrentColor = mat.color;
            }
        }
    }
}
