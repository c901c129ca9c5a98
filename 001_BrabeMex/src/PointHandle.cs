using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using Utilities.Plotting;

/// <summary>
/// Drag handle for one plot data point; mirrors its local position into the plot data and a
/// coordinate label.
/// </summary>
public class PointHandle : MonoBehaviour
{
    public AbstractPlot plot;
    public PlotData.DataPoint point;
    public TextMeshPro positionText;
    public Collider boxCollider;
    public bool showPosition;
    private Vector3 oldPosition;
    private bool isHeld;

    /// <summary>
    /// Call before use: records the starting position so Update does not push a spurious change,
    /// and stops the handle's own collider hitting boxCollider.
    /// </summary>
    public void Setup()
    {
        oldPosition = transform.localPosition;
        Collider hubCollider = GetComponent<Collider>();
        Physics.IgnoreCollision(this.boxCollider, hubCollider);
        SetPositionTextValue(false);
    }

    public void SetTextVisible(bool visible)
    {
        this.showPosition = visible;
        this.positionText.enabled = visible;
    }

    /// <summary>
    /// Holding wins over highlight: while isHeld is true, SetTextVisibleOnHighlight leaves the
    /// label alone.
    /// </summary>
    public void SetTextVisibleOnGrab(bool visible)
    {
        isHeld = visible;
        if (showPosition) return;
        this.positionText.enabled = visible;
    }

    public void SetTextVisibleOnHighlight(bool visible)
    {
        if (showPosition || isHeld) return;
        this.positionText.enabled = visible;
    }

    public void SnapToGraphOnRelease()
    {
        // This function is called by an OnDrop event by the Hub because it cannot start coroutines

        if (!gameObject.activeInHierarchy) return;

        // Skipped when inactive because a coroutine cannot start on an inactive object.
        StartCoroutine(SnapToGraphCoroutine());

        // Special case for bar plots
        BarPlot bp = plot as BarPlot;
        bp?.ArrangeBars();
    }

    public IEnumerator SnapToGraphCoroutine()
    {
        // Waits for end of frame so the clamp acts on the position left after the drop.
        yield return new WaitForEndOfFrame();

        PlotData _plotData = plot.GetPlotData();

        // Clamp points to their respective axes limits of the graph.
        Vector3 position = transform.localPosition;
        // Only upper limits are clamped; a value below any lower bound is kept.
        if (transform.localPosition.x > _plotData.LimX)
        {
            position.x = _plotData.LimX;
        }

        if (transform.localPosition.y > _plotData.LimY)
        {
            position.y = _plotData.LimY;
        }

        if (transform.localPosition.z > _plotData.LimZ)
        {
            position.z = _plotData.LimZ;
        }
        transform.localPosition = position;

        SetPositionTextValue(showPosition);
        // Toggling active off and on re-runs the object's OnDisable and OnEnable handlers.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void SetPositionTextValue(bool visible)
    {
        // Rounded to one decimal, so 1.26 shows as 1.3.
        float x = (float)Math.Round(transform.localPosition.x, 1);
        float y = (float)Math.Round(transform.localPosition.y, 1);
        float z = (float)Math.Round(transform.localPosition.z, 1);

        // A z that rounds to 0 (e.g. 0.04) gives a two-value label such as (1.3, 2).
        if (z != 0)
        {
            positionText.text = string.Format("({0}, {1}, {2})", x, y, z);
        }
        else
        {
            positionText.text = string.Format("({0}, {1})", x, y);
        }

        positionText.enabled = visible;
    }

    void Update()
    {
        // Reset point. Normally, we would use the value of transform.localPosition same as SnapToGraphCoroutine(), but that
        // does not update in real time. Instead, we need to check for changes in position.
        if (transform.localPosition != oldPosition)
        {
            // Update the text value here.
            // We need to check for changes in position here since Bar Plots are arranged in random order on client side, and we need
            // to update the text value to reflect the correct order.
            oldPosition = transform.localPosition;
            // Plot data is updated before point.Point is overwritten, so the call receives the
            // point still holding its previous position.
            plot.UpdatePointPosition(point, transform.localPosition);
            point.Point = transform.localPosition;
            if (showPosition || isHeld) SetPositionTextValue(true);
        }
    }
}
