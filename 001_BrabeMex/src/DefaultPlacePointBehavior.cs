/*
 * Keeps a child PlaceholderMesh in step with the PlacePoint on the same object. Its copy is hidden
 * while something is placed and shown again on removal, and highlight start and stop are forwarded
 * to it.
 */
using Autohand;
using UnityEngine;


public class DefaultPlacePointBehavior : MonoBehaviour
{
    PlaceholderMesh placeHolder;
    PlacePoint placePoint;

    private void OnEnable()
    {
        placePoint = GetComponent<PlacePoint>();
        placeHolder = GetComponentInChildren<PlaceholderMesh>();

        placePoint.OnPlaceEvent += HidePlaceholder;
        placePoint.OnRemoveEvent += ShowPlaceholder;
        placePoint.OnHighlightEvent += HighlightPlaceholder;
        placePoint.OnStopHighlightEvent += StopHighlightPlaceholder;
    }
    /// <summary>
    /// Removes exactly the handlers added in OnEnable, so disabling and re-enabling leaves no
    /// duplicate subscriptions.
    /// </summary>
    private void OnDisable()
    {
        placePoint.OnPlaceEvent -= HidePlaceholder;
        placePoint.OnRemoveEvent -= ShowPlaceholder;
        placePoint.OnHighlightEvent -= HighlightPlaceholder;
        placePoint.OnStopHighlightEvent -= StopHighlightPlaceholder;
    }

    void HidePlaceholder(PlacePoint hand, Grabbable grab) { placeHolder.copy.gameObject.SetActive(false); }
    void ShowPlaceholder(PlacePoint hand, Grabbable grab) { placeHolder.copy.gameObject.SetActive(true); }
    void HighlightPlaceholder(PlacePoint hand, Grabbable grab) { placeHolder.OnHighlight(); }
    void StopHighlightPlaceholder(PlacePoint hand, Grabbable grab) { placeHolder.OnStopHighlight(); }
}
