/*
 * On each spray of the linked surface, checks two things: the fumed print must be ready for
 * collection and the liquid must be the surface's desired one. If both hold, raises the print's
 * target alpha to 1 and starts its visibility lerp.
 */
using UnityEngine;

public class IodinePrint : MonoBehaviour
{
    [SerializeField] private SprayableSurface sprayableSurface;
    [SerializeField] private FumableFingerprintSurface fumableSurface;

    private void Start()
    {
        sprayableSurface.OnSpray += OnFingerprintSprayed;
    }

    private void OnFingerprintSprayed(SpritzerLiquidType liquidType)
    {
        if (fumableSurface.isFingerprintReadyForCollection && sprayableSurface.IsDesiredSprayLiquid(liquidType))
        {
            fumableSurface.desiredEndLerpAlpha = 1;
            fumableSurface.ActivateVisibilityLerp();
        }
    }
}
