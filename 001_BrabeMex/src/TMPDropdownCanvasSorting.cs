/*
 * Matches a dropdown popup canvas's sorting layer and order to a reference canvas, and puts the
 * root canvas's "Blocker" child one order below it. Apply runs on enable and then every LateUpdate
 * until it completes once; disabling resets this so the next opening applies again. The popup is
 * touched only when its canvas has override sorting turned on.
 */
using UnityEngine;

public class TMPDropdownCanvasSorting : MonoBehaviour
{
    [Tooltip("Canvas whose sorting layer/order the popup should match. If empty, uses the nearest parent Canvas.")]
    [SerializeField] private Canvas referenceCanvas;

    private Canvas _popupCanvas;
    private Canvas _resolvedReference;
    /// <summary>
    /// Set only once Apply gets all the way through; earlier returns leave it false so LateUpdate
    /// retries.
    /// </summary>
    private bool _applied;

    private void OnEnable()
    {
        _applied = false;
        _resolvedReference = null;
        Apply();
    }

    private void OnDisable()
    {
        _applied = false;
        _popupCanvas = null;
        _resolvedReference = null;
    }

    private void LateUpdate()
    {
        // Don't keep applying after it's been applied
        if (_applied) return;
        Apply();
    }

    private Canvas ResolveReferenceCanvas()
    {
        if (referenceCanvas) return referenceCanvas;

        // Starts at the parent because this object holds the popup canvas itself.
        for (var t = transform.parent; t; t = t.parent)
        {
            var c = t.GetComponent<Canvas>();
            if (c) return c;
        }
        return null;
    }

    private void Apply()
    {
        if (!_popupCanvas) _popupCanvas = GetComponent<Canvas>();
        if (!_popupCanvas) return;

        // Only meaningful when TMP sets the canvas to override sorting.
        if (!_popupCanvas.overrideSorting) return;

        if (!_resolvedReference) _resolvedReference = ResolveReferenceCanvas();

        // Without a reference canvas the order falls back to 0 and the popup keeps its own layer.
        var order = _resolvedReference ? _resolvedReference.sortingOrder : 0;
        var layerId = _resolvedReference ? _resolvedReference.sortingLayerID : _popupCanvas.sortingLayerID;

        _popupCanvas.sortingLayerID = layerId;
        _popupCanvas.sortingOrder = order;
        FixBlocker(layerId, order);
        
        // Done. Don't run again.
        _applied = true;
    }

    private void FixBlocker(int layerId, int dropdownOrder)
    {
        // Without a reference canvas there is no root to search, so the blocker is left alone.
        var rootCanvas = _resolvedReference ? _resolvedReference.rootCanvas : null;
        if (!rootCanvas) return;

        var blockerTf = rootCanvas.transform.Find("Blocker");
        if (!blockerTf) return;

        var blockerCanvas = blockerTf.GetComponent<Canvas>();
        if (!blockerCanvas) return;

        blockerCanvas.sortingLayerID = layerId;
        // Example: a dropdown order of 5 puts the blocker at 4; at 0 or below both share the same
        // order.
        blockerCanvas.sortingOrder = dropdownOrder > 0 ? dropdownOrder - 1 : dropdownOrder;
    }
}
