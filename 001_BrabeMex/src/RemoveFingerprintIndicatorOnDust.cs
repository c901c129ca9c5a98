/*
 * Hides a fingerprint indicator object the first time dusting begins on the
 * DustableFingerprintSurface on the same object; hasRemovedIndicator makes later dust events do
 * nothing.
 */
using UnityEngine;

[RequireComponent(typeof(DustableFingerprintSurface))]
public class RemoveFingerprintIndicatorOnDust : MonoBehaviour
{
    [SerializeField] private GameObject fingerprintIndicator;
    private bool hasRemovedIndicator;
    private DustableFingerprintSurface fingerprintSurface;

    private void Start()
    {
        fingerprintSurface = GetComponent<DustableFingerprintSurface>();
        fingerprintSurface.OnFingerprintBeginLerp += BeginDustFingerprint;
    }
    

    private void BeginDustFingerprint()
    {
        if (!hasRemovedIndicator)
        {
            fingerprintIndicator.SetActive(false);
            hasRemovedIndicator = true;
        }
        
    }
}
