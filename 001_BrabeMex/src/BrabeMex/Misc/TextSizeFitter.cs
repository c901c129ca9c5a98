/*
 * Resizes its RectTransform every frame, in edit mode as well, to fit a TextMeshPro text's
 * rendered bounds. Each dimension is clamped below by minSize and padded by the text margins.
 */
using UnityEngine;
using TMPro;

namespace BrabeMex.Misc
{
[ExecuteAlways]
public class TextSizeFitter : MonoBehaviour { 
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] Vector2 minSize = new Vector2(20,10);

    RectTransform rectTransform;

    RectTransform MyRect {
        get {
            // The RectTransform is looked up lazily and cached. When it is missing, the lookup and
            // warning repeat on every access.
            if (rectTransform) return rectTransform;
            rectTransform = GetComponent<RectTransform>();

            if (!rectTransform)
                Debug.LogWarning(
                    "No rect transform on " +
                    gameObject.name +
                    ", this will cause lag!"
                );

            return rectTransform;
        }
    }
    Vector2 newSize;
    void Update() { 
        if (!text) return;
        // Margin x/z are left/right and y/w are top/bottom. Example: bounds 15×30 with minSize
        // 20×10 and all margins 5 give 30×40.
        newSize.x = (text.textBounds.size.x < minSize.x ? minSize.x : text.textBounds.size.x) + text.margin.x + text.margin.z;
        newSize.y = (text.textBounds.size.y < minSize.y ? minSize.y : text.textBounds.size.y) + text.margin.y + text.margin.w;
        MyRect.sizeDelta = newSize;

    }
}
}
