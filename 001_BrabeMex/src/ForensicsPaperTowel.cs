/*
 * Fades the towel's colour toward dampColor when it is sprayed with the chosen liquid type. The
 * SprayableSurface's OnSpray event only sets a flag, and Update then lerps a cached colour each
 * frame and writes it to a material copy made in Start.
 */
using UnityEngine;

[RequireComponent(typeof(SprayableSurface))]
public class ForensicsPaperTowel : MonoBehaviour
{
    private SprayableSurface sprayableSurface;

    [SerializeField]
    private MeshRenderer paperTowelMeshRenderer;

    [SerializeField]
    private Color dampColor;

    [SerializeField]
    private SpritzerLiquidType desiredLiquidType;

    /// <summary>
    /// Each frame's lerp fraction is Time.deltaTime times this, so at 60 fps about one sixth of the
    /// remaining gap closes per frame.
    /// </summary>
    private float colorLerpRate = 10;

    private Material materialCopy;

    private bool isLerpingColor;
    private Color currentLerpedColor;

    [NaughtyAttributes.Button("ColorTest")]
    void test()
    {
        isLerpingColor = true;
    }

    private void Start()
    {
        sprayableSurface = GetComponent<SprayableSurface>();
        sprayableSurface.OnSpray += RecieveSpray;

        materialCopy = new Material(paperTowelMeshRenderer.material);
        paperTowelMeshRenderer.material = materialCopy;

        currentLerpedColor = paperTowelMeshRenderer.material.color;
    }

    private void Update()
    {
        if(isLerpingColor)
        {
            if(currentLerpedColor != dampColor)
            {
                currentLerpedColor = Color.Lerp(currentLerpedColor, dampColor, Time.deltaTime * colorLerpRate);
                paperTowelMeshRenderer.material.color = currentLerpedColor;
            }
            else
            {
                isLerpingColor = false;
            }
        }
    }

    void RecieveSpray(SpritzerLiquidType liquidType)
    {
        // Any other liquid type is ignored, and a second matching spray only sets the flag again.
        if(liquidType == desiredLiquidType)
        {
            isLerpingColor = true;
        }
    }
}
