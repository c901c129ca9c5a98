/*
 * Each frame, watches the fumable surface's lerpAlpha; once it passes 0.5, puts materialToSwapTo
 * on the paper renderer and disables this component so Update stops running.
 */
using UnityEngine;

public class SwapMaterialOnFume : MonoBehaviour
{
    private FumableFingerprintSurface surface;
    [SerializeField] private MeshRenderer paperMeshRenderer;
    [SerializeField] private Material materialToSwapTo;
    private bool hasSwapped;

    private void Start()
    {
        surface = GetComponent<FumableFingerprintSurface>();
    }

    private void Update()
    {
        if (!hasSwapped && surface.lerpAlpha > 0.5f)
        {
            paperMeshRenderer.material = materialToSwapTo;
            hasSwapped = true;
            enabled = false;
        }
    }
}
