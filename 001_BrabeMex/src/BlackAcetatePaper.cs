/*
 * Adds the "Fumable" tag to this object the first time a fingerprint is pressed on any of its
 * assigned surfaces.
 */
using UnityEngine;

public class BlackAcetatePaper : MonoBehaviour
{
    [SerializeField] private FingerprintPlaceSurface[] fingerprintPlaceSurfaces;

    private BrabeMex.Misc.Tags.Tags tagsComponent;

    private bool isReadyToBeFumed = false;

    // Start is called before the first frame update
    void Start()
    {
        tagsComponent = GetComponent<BrabeMex.Misc.Tags.Tags>();

        foreach(FingerprintPlaceSurface fingerprintPlaceSurface in fingerprintPlaceSurfaces)
        {
            fingerprintPlaceSurface.OnFingerprintPress += PressFingerprint;
        }
    }

    private void PressFingerprint()
    {
        // The flag turns every later press into a no-op, so the tag is added only once.
        if ( !isReadyToBeFumed )
        {
            tagsComponent.AddTag("Fumable");
            isReadyToBeFumed = true;
        }
    }

}
