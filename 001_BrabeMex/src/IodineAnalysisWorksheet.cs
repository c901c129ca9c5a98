/*
 * Unlocks the paper cutting activity once fingerprints have been pressed as many times as there
 * are placing surfaces, and reveals the fingerprints after ink is applied.
 */
using UnityEngine;

public class IodineAnalysisWorksheet : MonoBehaviour
{
    [SerializeField] WaxyPrintPad printPad;
    [SerializeField] GameObject fingerprintsParent;
    int fingerprintPlaceCount = 0;
    [SerializeField] FingerprintPlaceSurface[] fingerprintPlaceSurfaces;
    [SerializeField] GameObject paperCuttingActivity;
    void Start()
    {
        printPad.OnFingerTouched += OnInkApplied;
        foreach (FingerprintPlaceSurface f in fingerprintPlaceSurfaces)
        {
            f.OnFingerprintPress += PlaceFinger;
        }
    }

    void OnInkApplied()
    {
        fingerprintsParent.SetActive(true);
    }

    void PlaceFinger()
    {
        // Presses are counted, not distinct surfaces, so repeat presses on one surface also count.
        // With no surfaces assigned the count never matches.
        fingerprintPlaceCount++;
        if(fingerprintPlaceCount == fingerprintPlaceSurfaces.Length)
        {
            paperCuttingActivity.SetActive(true);
        }
    }


}
