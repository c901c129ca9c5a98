/*
 * Shows one shared info box beside whichever popup source asks for it, counting overlapping show
 * requests so the box hides only when all of them have ended or a hide is forced.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VXRLMenuInfoPopupHandler : MonoBehaviour
{
    [SerializeField] private Transform infoBox;
    [SerializeField] private TextMeshProUGUI infoText;

    private int highlights;

    public void EnableInfoPopup(VXRLMenuInfoPopup info)
    {
        highlights++;

        VXRLTranslationHandler.TranslateImmediate(infoText, info.infoTranslationKey);

        // The offset is scaled by 1/500: an offset of (250, 0) puts the box 0.5 units right of the
        // source.
        infoBox.position = info.transform.position + (Vector3)(info.offset / 500f);

        infoBox.gameObject.SetActive(true);
    }

    public void DisableInfoPopup(bool forceDisable = false)
    {
        highlights--;

        if (highlights > 0 && !forceDisable)
            return;

        // Resetting to zero means extra or forced disables can't leave the count below zero for
        // the next show.
        highlights = 0;

        infoBox.gameObject.SetActive(false);
        infoBox.position = Vector3.zero;
    }
}
