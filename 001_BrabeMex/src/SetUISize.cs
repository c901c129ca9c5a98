/*
 * Sets the width or height in this RectTransform's sizeDelta and keeps the other; with stretched
 * anchors that value is an offset, not the full size.
 */
using UnityEngine;

public class SetUISize : MonoBehaviour
{
    RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void SetWidth(float val)
    {
        rectTransform.sizeDelta = new Vector2(val, rectTransform.sizeDelta.y);
    }

    public void SetHeight(float val)
    {
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, val);
    }
}
