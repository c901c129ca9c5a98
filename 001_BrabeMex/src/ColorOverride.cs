using UnityEngine;

/// <summary>
/// Overrides the color property on a renderer's material.
/// Used to create multiple lantern models using a single one and applying different colors.
/// </summary>
public class ColorOverride : MonoBehaviour
{

    /// <summary>
    /// Name of the property where the color is stored within the material
    /// </summary>
    public string colorPropertyName = "_BaseColor";
    /// <summary>
    /// A property block changes the colour on each renderer while every renderer keeps sharing one
    /// material.
    /// </summary>
    private MaterialPropertyBlock materialPropertyBlock;

    /// <summary>
    /// The renderers that will have their property block overriden
    /// </summary>
    [SerializeField]
    private Renderer[] renderers;

    /// <summary>
    /// Also runs in the editor when values change, so the colour can be previewed without entering
    /// Play mode.
    /// </summary>
    private void OnValidate()
    {
        UpdateColor();
    }

    private void Start()
    {
        UpdateColor();
    }

    /// <summary>
    /// Setup Property Blocks and other needed items
    /// </summary>
    public void Setup()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// Update all renderer property blocks to match new color
    /// </summary>
    private void UpdateColor()
    {
        if (materialPropertyBlock == null)
        {
            // Created lazily, because OnValidate can run before Start.
            Setup();
        }
        
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];

            // Reading the existing block first keeps other overrides already on the renderer.
            renderer.GetPropertyBlock(materialPropertyBlock);

            // The shader must have a property named colorPropertyName, or the colour does not
            // show.
            materialPropertyBlock.SetColor(this.colorPropertyName, this.color);

            renderer.SetPropertyBlock(materialPropertyBlock);
        }
    }

    public Color color;
}
