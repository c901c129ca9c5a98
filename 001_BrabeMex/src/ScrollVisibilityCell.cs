using System;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Helper component for managing the visibility state of an object within a scroll rect.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ScrollVisibilityCell : MonoBehaviour
{
    /// <summary>The visibility manager that controls the visible elements in the ScrollRect.</summary>
    [SerializeField] private ScrollVisibilityManager visibilityManager;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private GameObject mainGroup;

    #region Events
    /// <summary>Unity Event that fires when this object enters fully on screen.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnEnterFullyOnScreen;

    /// <summary>Unity Event that fires when this object exits fully on screen.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnExitFullyOnScreen;

    /// <summary>Unity Event that fires when this object enters the 'fade threshold'. The 'fade threshold' is reached when less than 66% of this object is visible in the viewport.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnEnterFadeThreshold;

    /// <summary>Unity Event that fires when this object exits the 'fade threshold'. The 'fade threshold' is reached when less than 66% of this object is visible in the viewport.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnExitFadeThreshold;

    /// <summary>Unity Event that fires when this object starts to be on screen, no matter how small.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnEnterScreen;

    /// <summary>Unity Event that fires when this object is no longer on screen at all.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnExitScreen;

    /// <summary>Unity Event that fires when this object goes beyond the 'outer bounds'. These bounds are set by the visibilityManager.outerBoundsMult variable.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnExceedOuterBounds;

    /// <summary>Unity Event that fires when this object comes back within the 'outer bounds'. These bounds are set by the visibilityManager.outerBoundsMult variable.</summary>
    [Foldout("Visibility Events")]
    public UnityEvent OnWithinOuterBounds;
    #endregion

    private RectTransform _rt;
    private bool isFullyOnScreen;
    private bool isPartiallyOnScreen;
    private bool isWithinOuterBounds;
    private bool isInFadeThreshold;
    private bool subscribedToManager;
    private bool initialized;

    private RectTransform RectTransform
    {
        get
        {
            if (_rt == null)
            {
                _rt = transform as RectTransform;
            }
            return _rt;
        }
    }

    /// <summary>
    /// Swaps managers by unsubscribing from the old one first, firing exit events for any state
    /// still held, then resubscribing only while active so no handler is left on a manager that may
    /// never call back.
    /// </summary>
    public void SetManager(ScrollVisibilityManager manager)
    {
        if (subscribedToManager)
        {
            OnDisable();
        }

        visibilityManager = manager;

        if (gameObject.activeInHierarchy)
        {
            OnEnable();
        }
    }

    private void OnEnable()
    {
        // Cleared so the next update fires the enter event for every current state even if the
        // flag already matches, giving listeners a fresh baseline after enabling.
        initialized = false;

        if (visibilityManager != null && !subscribedToManager)
        {
            // The subscribedToManager guard stops a second subscription when SetManager calls this
            // while Unity has already enabled the component.
            visibilityManager.UpdateVisibility += HandleVisibilityUpdate;
            subscribedToManager = true;
        }
    }
    /// <summary>
    /// Fires exit events in the order full, fade, screen, outer bounds so listeners see the cell
    /// leave view before it leaves the outer bounds.
    /// </summary>
    private void OnDisable()
    {
        initialized = false;

        if (visibilityManager != null)
        {
            visibilityManager.UpdateVisibility -= HandleVisibilityUpdate;

            if (isFullyOnScreen)
            {
                isFullyOnScreen = false;
                OnExitFullyOnScreen.Invoke();
            }

            if (isInFadeThreshold)
            {
                isInFadeThreshold = false;
                OnExitFadeThreshold.Invoke();
            }

            if (isPartiallyOnScreen)
            {
                isPartiallyOnScreen = false;
                OnExitScreen.Invoke();
            }

            if (isWithinOuterBounds)
            {
                isWithinOuterBounds = false;
                OnExceedOuterBounds.Invoke();
            }
        }

        subscribedToManager = false;
    }

    /// <summary>
    /// Converts the cell's world corners into the viewport's local space so they compare directly
    /// with the manager's local viewport rects.
    /// </summary>
    private void HandleVisibilityUpdate(Rect viewportRect, Rect outerBoundsRect)
    {
        Vector3[] cellCorners = new Vector3[4];
        RectTransform.GetWorldCorners(cellCorners);
        for (int i = 0; i < cellCorners.Length; i++)
        {
            cellCorners[i] = visibilityManager.Viewport.InverseTransformPoint(cellCorners[i]);
        }

        // Uses min and max over all four corners so a rotated or mirrored cell still yields a rect
        // with positive width and height.
        Rect GetNormalizedRect(Vector3[] corners)
        {
            float minX = Mathf.Min(corners[0].x, corners[1].x, corners[2].x, corners[3].x);
            float maxX = Mathf.Max(corners[0].x, corners[1].x, corners[2].x, corners[3].x);
            float minY = Mathf.Min(corners[0].y, corners[1].y, corners[2].y, corners[3].y);
            float maxY = Mathf.Max(corners[0].y, corners[1].y, corners[2].y, corners[3].y);
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        Rect normalizedCellRect = GetNormalizedRect(cellCorners);

        bool isFullyOnScreenNow = FullyWithinViewport(viewportRect, normalizedCellRect);
        bool isWithinOuterBoundsNow = FullyWithinViewport(outerBoundsRect, normalizedCellRect);
        float visibilityPercentage = CalculateVisibilityPercentage(viewportRect, normalizedCellRect);

        UpdateVisibility(visibilityPercentage, isFullyOnScreenNow, isWithinOuterBoundsNow);
    }

    private void UpdateVisibility(float visibilityPercentage, bool isFullyOnScreenNow, bool isWithinOuterBoundsNow)
    {
        if (isFullyOnScreenNow)
        {
            // Before initialization the enter event fires even when the stored flag is already
            // true, so the first update after enabling always reports state.
            if (!isFullyOnScreen || !initialized)
            {
                isFullyOnScreen = true;
                OnEnterFullyOnScreen.Invoke();
            }
        }
        else if (isFullyOnScreen)
        {
            isFullyOnScreen = false;
            OnExitFullyOnScreen.Invoke();
        }

        // A cell counts as in the fade threshold when under 66% of its area is visible, and a
        // fully hidden cell (0%) is also inside it.
        bool inSoftEdge = visibilityPercentage < 0.66f;
        if (inSoftEdge)
        {
            if (!isInFadeThreshold || !initialized)
            {
                isInFadeThreshold = true;
                OnEnterFadeThreshold.Invoke();
            }
        }
        else if (isInFadeThreshold)
        {
            isInFadeThreshold = false;
            OnExitFadeThreshold.Invoke();
        }

        if (visibilityPercentage > 0f)
        {
            if (!isPartiallyOnScreen || !initialized)
            {
                isPartiallyOnScreen = true;
                OnEnterScreen.Invoke();
            }
        }
        else if (isPartiallyOnScreen)
        {
            isPartiallyOnScreen = false;
            OnExitScreen.Invoke();
        }

        if (isWithinOuterBoundsNow)
        {
            if (!isWithinOuterBounds || !initialized)
            {
                isWithinOuterBounds = true;
                OnWithinOuterBounds.Invoke();
            }
        }
        else if (isWithinOuterBounds)
        {
            isWithinOuterBounds = false;
            OnExceedOuterBounds.Invoke();
        }

        if(!initialized)
        {
            initialized = true;
        }

        // Alpha ramps linearly up to the threshold, then stays at 1, so 33% visible gives 0.5
        // alpha and 66% or more gives full opacity.
        if(canvasGroup) canvasGroup.alpha = Mathf.Clamp01(visibilityPercentage / 0.66f);

        // Deactivating the content of cells with no visible area leaves the cell itself active so
        // it keeps receiving updates.
        if(mainGroup) mainGroup.SetActive(visibilityPercentage > 0f);
    }

    private bool FullyWithinViewport(Rect viewportRect, Rect cellRect)
    {
        // Checks only the min and max corners; since both rects are axis-aligned this is enough
        // for containment, and edges that touch count as inside.
        return cellRect.xMin >= viewportRect.xMin && cellRect.yMin >= viewportRect.yMin &&
               cellRect.xMax <= viewportRect.xMax && cellRect.yMax <= viewportRect.yMax;
    }

    private float CalculateVisibilityPercentage(Rect viewportRect, Rect cellRect)
    {
        float leftBound = Mathf.Max(0, Mathf.Min(viewportRect.xMax, cellRect.xMax) - Mathf.Max(viewportRect.xMin, cellRect.xMin));
        float topBound = Mathf.Max(0, Mathf.Min(viewportRect.yMax, cellRect.yMax) - Mathf.Max(viewportRect.yMin, cellRect.yMin));
        // Returning early avoids any division when there is no overlap; a zero-area cell that does
        // overlap still divides by zero before the clamp.
        if (leftBound <= 0f || topBound <= 0f)
        {
            return 0f;
        }
        float visibleArea = leftBound * topBound;
        float cellArea = cellRect.width * cellRect.height;
        // Example: a 100x50 cell with 100x30 visible gives 3000 / 5000 = 0.6.
        return Mathf.Clamp01(visibleArea / cellArea);
    }
}
