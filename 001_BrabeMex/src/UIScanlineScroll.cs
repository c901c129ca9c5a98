using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIScanlineScroll : MonoBehaviour
{
    [SerializeField] private float pixelsPerSecond = 12f; // speed of scroll
    [SerializeField] private float loopPixels = 64f;      // height of one "band" tile

    private RectTransform rt;
    private Vector2 startPos;

    /// <summary>
    /// The starting position is the loop origin; moving the rect elsewhere later shifts where it
    /// resets.
    /// </summary>
    void Awake()
    {
        rt = (RectTransform)transform;
        startPos = rt.anchoredPosition;
    }

    void Update()
    {
        var pos = rt.anchoredPosition;

        // scroll downward by default; flip sign for upward
        pos.y -= pixelsPerSecond * Time.unscaledDeltaTime;

        // seamless loop: reset once we've moved by one band
        if ((startPos.y - pos.y) >= loopPixels)
        {
            // Snaps back once a full band has scrolled; e.g. 12 px/s and 64 px loops every 5.3 s.
            pos.y = startPos.y;
        }

        rt.anchoredPosition = pos;
    }
}
