/*
 * Resizes this RectTransform's height to span every eligible descendant rect, plus padding, and
 * keeps its top edge where it was. It runs on enable and from the context menu, and works in edit
 * mode too. RefreshHeight gathers the lowest and highest corner of all descendants in this rect's
 * local space, sets the new height, then shifts the anchored position to cancel the move the
 * resize causes around the pivot.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
[RequireComponent(typeof(RectTransform))]
public class FitRectHeightToChildren : MonoBehaviour {
    [Header("Settings")]
    [SerializeField] private bool includeInactiveChildren = false;
    [SerializeField] private bool updateContinuously = false;
    [SerializeField] private float paddingTop = 0f;
    [SerializeField] private float paddingBottom = 0f;

    private RectTransform rectTransform;
    private readonly Vector3[] corners = new Vector3[4];

    private void OnEnable() {
        CacheReferences();
        RefreshHeight();
    }

    [ContextMenu("Refresh Height")]
    public void RefreshHeight() {
        CacheReferences();

        bool foundAnyChild = false;

        // Start at the opposite extremes so the first measured corner sets both bounds; if nothing
        // is found the method returns before using them.
        float minWorldY = float.MaxValue;
        float maxWorldY = float.MinValue;

        MeasureChildrenRecursive(rectTransform, ref foundAnyChild, ref minWorldY, ref maxWorldY);

        if (!foundAnyChild) {
            return;
        }

        float oldHeight = rectTransform.rect.height;

        // Top edge in anchored space, the part of the height above the pivot. Example: pivot 0.5,
        // height 100, y 0 gives top 50; a target height of 160 gives a new top of 80, correction
        // -30 moves y to -30, and the top is back at 50.
        float oldTopY = rectTransform.anchoredPosition.y + oldHeight * (1f - rectTransform.pivot.y);

        float targetHeight = maxWorldY - minWorldY + paddingTop + paddingBottom;

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetHeight);

        float newHeight = rectTransform.anchoredPosition.y + targetHeight * (1f - rectTransform.pivot.y);

        float correction = oldTopY - newHeight;
        rectTransform.anchoredPosition += new Vector2(0f, correction);

        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);


    }

    /// <summary>
    /// Walks the whole subtree depth first, folding each child's four corners into minY and maxY in
    /// this rect's local space. A child that is not a RectTransform, or is inactive while inactive
    /// children are excluded, is skipped along with all of its descendants.
    /// </summary>
    private void MeasureChildrenRecursive(RectTransform parent, ref bool foundAnyChild, ref float minY, ref float maxY) {
        for (int i = 0; i < parent.childCount; i++) {
            RectTransform child = parent.GetChild(i) as RectTransform;

            if (child == null) {
                continue;
            }

            if (!includeInactiveChildren && !child.gameObject.activeInHierarchy) {
                continue;
            }

            child.GetWorldCorners(corners);

            for (int c = 0; c < 4; c++) {
                Vector3 localPoint = rectTransform.InverseTransformPoint(corners[c]);

                minY = Mathf.Min(minY, localPoint.y);
                maxY = Mathf.Max(maxY, localPoint.y);
            }

            foundAnyChild = true;

            MeasureChildrenRecursive(child, ref foundAnyChild, ref minY, ref maxY);
        }
    }

    private void CacheReferences() {
        if (rectTransform == null) {
            rectTransform = GetComponent<RectTransform>();
        }
    }
}
