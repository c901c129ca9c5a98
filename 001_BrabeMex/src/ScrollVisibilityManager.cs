using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Manages the visibility of UI cells in a scroll rect and provides tuneable changes such as outer bounds.
/// </summary>
public class ScrollVisibilityManager : MonoBehaviour
{
    /// <summary>Represents a method that is called at a VisibilityUpdate.</summary>
    /// <param name="viewportRect">The normalized viewport.</param>
    /// <param name="outerBoundsRect">The viewport scaled by the outer bounds multiplier.</param>
    public delegate void VisibilityUpdateHandler(Rect viewportRect, Rect outerBoundsRect);

    /// <summary>Fires whenever the visibility of the viewport is checked.</summary>
    public event VisibilityUpdateHandler UpdateVisibility;

    /// <summary>The ScrollRect that this VisibilityManager checks against.</summary>
    [SerializeField] private ScrollRect scrollRect;

    /// <summary>Multiplier applied to the viewport's shorter side to build the outer bounds.</summary>
    [SerializeField]
    private float outerBoundsMult = 1.5f;

    /// <summary>
    /// When false, LateUpdate checks every frame that anyone is subscribed, not only after scroll
    /// or resize.
    /// </summary>
    [SerializeField] 
    private bool updateOnlyWhenScrolled = true;

    /// <summary>The local corners of the viewport.</summary>
    private readonly Vector3[] viewportCorners = new Vector3[4];

    /// <summary>The viewport transform.</summary>
    private RectTransform viewport;

    /// <summary>The viewport transform.</summary>
    public RectTransform Viewport { get { return viewport; } }

    /// <summary>Whether to check against the viewport, set to true first for the initial check.</summary>
    private bool visibilityDirty = true;

    private void Awake()
    {
        if (scrollRect == null)
        {
            Debug.LogError("ScrollRect is not assigned in ScrollVisibilityManager.");
            // Disabling stops LateUpdate, which would otherwise dereference the unset viewport.
            enabled = false;
            return;
        }

        viewport = scrollRect.viewport;

        scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
    }

    private void OnDestroy()
    {
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
        }
    }

    private void OnEnable()
    {
        //obligatory check at start
        visibilityDirty = true;
    }

    /// <summary>
    /// A resize of this object changes what the viewport covers, so cells must be checked again.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        visibilityDirty = true;
    }

    /// <summary>Check anytime we see a change in the ScrollRect.</summary>
    /// <param name="a">Don't use this, just here as a template.</param>
    private void OnScrollValueChanged(Vector2 a)
    {
        visibilityDirty = true;
    }

    /// <summary>Handle actual visibility checks after UI updates. This MUST happen after a UI update and not in Update, otherwise there can be
    /// visual layout bugs.</summary>
    private void LateUpdate()
    {
        // Skips the work while no cell is subscribed; the dirty flag stays set, so the first
        // subscriber still gets a check.
        if (viewport == null || UpdateVisibility == null) return;

        if (updateOnlyWhenScrolled && !visibilityDirty) return;
        visibilityDirty = false;

        UpdateNow();
    }

    /// <summary>Updates all visiblity checks immediately. Useful if you know something will mess up visiblity outside of the viewport rect transform update loop.</summary>
    public void UpdateNow()
    {
        // Local corners keep the rect in the viewport's own space, which matches the space the
        // cells convert their corners into.
        viewport.GetLocalCorners(viewportCorners);

        Rect viewportRect = GetNormalizedRect(viewportCorners);
        Rect outerBoundsRect = ScaleRectProportionally(viewportRect, outerBoundsMult);

        // Update visibility checks
        UpdateVisibility?.Invoke(viewportRect, outerBoundsRect);
    }

    /// <summary>
    /// Relies on GetLocalCorners order: index 0 is bottom-left and index 2 is top-right.
    /// </summary>
    private static Rect GetNormalizedRect(Vector3[] corners)
    {
        var min = corners[0];
        var max = corners[2];
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
    
    /// <summary>
    /// Scales a rectangle from its center: the shorter side is multiplied by the factor and the longer side grows by the
    /// same amount. The method returns a new Rect object with the adjusted dimensions, centered on the original 
    /// rectangle's center point.
    /// </summary>
    /// <param name="rect">The rectangle to be scaled.</param>
    /// <param name="scalar">The factor by which to scale the shorter side. For example, a scalar of 1.16 will make it 16% larger, while a scalar of 0.8 will make it 20% smaller.</param>
    /// <returns>Returns a new Rect object representing the scaled rectangle, centered on the original rectangle's center.</returns>
    private static Rect ScaleRectProportionally(Rect rect, float scalar)
    {
        // Both sides grow by the same absolute amount, so the margin is equal on all edges.
        // Example: 400x200 with 1.5 gives 500x300.
        float xSide = Mathf.Min(rect.width, rect.height);
        float ySide = Mathf.Max(rect.width, rect.height);

        float newSmallSide = xSide * scalar;
        // scaling the ySide by the difference of small side mult at the end and small side mult at the start, such that
        // the new small side mult is the proper size
        float diff = newSmallSide - xSide;

        // update the rectangle dimension by growing by a difference
        float newLargeSide = ySide + diff;

        // set the side lengths appropriately
        float xSideLength = rect.width > rect.height ? newLargeSide : newSmallSide;
        float ySideLength = rect.width > rect.height ? newSmallSide : newLargeSide;

        Vector2 center = rect.center;
        Rect newRect = new(center.x - xSideLength * 0.5f, 
                           center.y - ySideLength * 0.5f, 
                           xSideLength, 
                           ySideLength);

        return newRect;
    }
}
