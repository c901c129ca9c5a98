using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NaughtyAttributes;

/// <summary>
/// Hover target that asks the shared popup handler to show this object's info text, optionally
/// swapping its sprite while highlighted.
/// </summary>
public class VXRLMenuInfoPopup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /* Script will display an info popup is the script is open, and the attached EventSystem that the parent has that this script is attached to, is anyone highlighting this object. */
    
    [TextArea(3,5)]
    public string infoText;
    public string infoTranslationKey;
    public Vector2 offset;
    
    [SerializeField] private bool spriteSwap;
    [SerializeField] [ShowIf("spriteSwap")] private Image targetImage;
    [SerializeField] [ShowIf("spriteSwap")] private Sprite normalSprite;
    [SerializeField] [ShowIf("spriteSwap")] private Sprite highlightedSprite;

    public void OnPointerEnter(PointerEventData eventData) {
        
        VXRLMenu.Other.InfoPopupHandler.EnableInfoPopup(this);
        if (spriteSwap && targetImage)
            targetImage.sprite = highlightedSprite;
    }

    public void OnPointerExit(PointerEventData eventData) {

        // Passes false on pointer exit and true when disabled, so the handler can close the popup
        // immediately when the object disappears.
        VXRLMenu.Other.InfoPopupHandler.DisableInfoPopup(false);
        if (spriteSwap && targetImage)
            targetImage.sprite = normalSprite;
    }

    /// <summary>
    /// Closing on disable keeps a popup from staying open after its source is hidden mid-hover.
    /// </summary>
    private void OnDisable()
    {
        VXRLMenu.Other.InfoPopupHandler.DisableInfoPopup(true);
        if (spriteSwap && targetImage)
            targetImage.sprite = normalSprite;
    }

    private void OnDrawGizmosSelected()
    {
        // Editor preview of where the popup will appear: offset is scaled by 1/500, so (250, 0)
        // draws the marker 0.5 units to the right.
        Vector3 position = transform.position + (Vector3)(offset / 500);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(position, 0.03f);
    }
}
