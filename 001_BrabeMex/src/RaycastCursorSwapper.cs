/*
 * Writes error-level log messages: on pointer enter it logs each interactable the XR ray
 * interactor is hovering, and on pointer exit it logs whether hover is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class RaycastCursorSwapper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject reticleToSwapTo;
    [SerializeField] private XRRayInteractor interactor;

    public void OnPointerEnter(PointerEventData eventData)
    {
        foreach (var i in interactor.interactablesHovered)
        {
            Debug.LogError(i);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.LogError(interactor.isHoverActive);
    }
}
