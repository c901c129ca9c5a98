using UnityEngine;

/// <summary>
/// Lays out child RectTransforms left to right in rows, moving down a row when the next child would
/// pass maxRowWidth.
/// </summary>
public class DynamicRowContainer : MonoBehaviour
{
    public float maxRowWidth = 500f; // Maximum width of the row
    public float spacing = 10f; // Spacing between elements in the row

    private RectTransform containerRectTransform;
    private System.Collections.Generic.List<RectTransform> childElements = new System.Collections.Generic.List<RectTransform>();

    void Start()
    {
        containerRectTransform = GetComponent<RectTransform>();

        RectTransform[] children = new RectTransform[transform.childCount];
        for (int i = 0; i < children.Length; i++)
        {
            children[i] = transform.GetChild(i) as RectTransform;
        }
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i] != null)
            {
                AddChild(children[i]);
            }
        }
    }

    public void AddChild(RectTransform childRectTransform)
    {
        childRectTransform.SetParent(containerRectTransform); // Set child's parent to the container

        CalculateChildPosition(childRectTransform, childElements.Count);
        childElements.Add(childRectTransform);
    }

    private void CalculateChildPosition(RectTransform childRectTransform, int index)
    {
        float childWidth = childRectTransform.rect.width;
        float childHeight = childRectTransform.rect.height;

        Vector2 lastChildPosition = GetLastChildPosition();
        // Example: last child centred at x=100, width 50, spacing 10 gives 135 from
        // GetLastChildPosition, so a 40-wide child lands at 155.
        float x = lastChildPosition.x + childWidth / 2;

        // If the child would exceed the maximum width, start a new row
        if (x > maxRowWidth)
        {
            // A wrapped row drops by this child's height plus spacing.
            x = -containerRectTransform.rect.width / 2 + spacing + childWidth / 2;
            lastChildPosition.y -= childHeight + spacing;
        }

        Vector2 newPosition = new Vector2(x, childElements.Count > 0 ? lastChildPosition.y : lastChildPosition.y - childHeight / 2);
        childRectTransform.anchoredPosition = newPosition;
        // Set the sibling index of the child to maintain the order
        childRectTransform.SetSiblingIndex(index);
    }

    private Vector2 GetLastChildPosition()
    {
        if (childElements.Count > 0)
        {
            RectTransform lastChild = childElements[childElements.Count - 1];
            return lastChild.anchoredPosition + new Vector2(lastChild.rect.width / 2 + spacing, 0);
        }
        else
        {
            // With no children yet, the first position is the container's top-left corner inset by
            // spacing, measured from the container's centre.
            return new Vector2(-containerRectTransform.rect.width / 2 + spacing, containerRectTransform.rect.height / 2 - spacing);
        }
    }

}
