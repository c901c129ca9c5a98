using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Raises and lowers a bed, and curls or flattens the top part of that
/// bed linearly.
/// </summary>
public class NursingBedController : MonoBehaviour
{
    [SerializeField]
    private GameObject bed;
    [SerializeField]
    private GameObject topBed;
    [SerializeField]
    private float maxBedHeight;
    [SerializeField]
    private float raiseRate = 0.0125f;
    [SerializeField]
    private float curlRate = 0.25f;

    /// <summary>
    /// Read-only in the Inspector; holds height as a fraction 0..1 of maxBedHeight.
    /// </summary>
    [DisableIf("true")]
    [SerializeField]
    [Range(0, 1)]
    private float currentBedHeight;
    [SerializeField]
    private Vector2 angleLimits;
    private bool flattened = false;
    private bool curled = false;

    private RaiseState raiseState = RaiseState.none;
    private CurlState curlState = CurlState.none;

    private Vector3 initialPos;

    public UnityEvent<float> onHeightChange;
    public UnityEvent<float> onAngleChange;
    public UnityEvent onFlattened;
    public UnityEvent onCurledFull;

    private void Awake()
    {
        initialPos = bed.transform.localPosition;
        // initialPos is the lowest height; all height and limit math is relative to the Awake
        // position.
        RecalculateCurrentBedHeight();
    }

    /// <summary>
    /// Begins raising the bed.
    /// </summary>
    public void BeginRaise()
    {
        raiseState = RaiseState.raising;
    }

    /// <summary>
    /// Stops raising or lowering the bed.
    /// </summary>
    public void EndRaise()
    {
        raiseState = RaiseState.none;
    }

    /// <summary>
    /// Begins lowering the bed.
    /// </summary>
    public void BeginLower()
    {
        raiseState = RaiseState.lowering;
    }

    /// <summary>
    /// Begins curling the top part of the bed.
    /// </summary>
    public void BeginCurl()
    {
        curlState = CurlState.curling;
    }

    /// <summary>
    /// Stops curling or flattening the top part of the bed.
    /// </summary>
    public void EndCurl()
    {
        curlState = CurlState.none;
    }

    /// <summary>
    /// Begins flattening the top part of the bed.
    /// </summary>
    public void BeginFlatten()
    {
        curlState = CurlState.flattening;
    }

    private void Update()
    {
        switch (raiseState)
        {
            case RaiseState.raising:
                Raise();
                break;
            case RaiseState.lowering:
                Lower();
                break;
            default:
                break;
        }

        switch (curlState)
        {
            case CurlState.curling:
                Bend();
                break;
            case CurlState.flattening:
                Flatten();
                break;
            default:
                break;
        }
    }

    private void Raise()
    {
        // Validate raising won't cause overflow past max raise
        if (bed.transform.localPosition.y + raiseRate <= initialPos.y + maxBedHeight)
        {
            bed.transform.localPosition += new Vector3(0, raiseRate, 0);
        }
        RecalculateCurrentBedHeight();
        // Fires every frame while raising, even at the limit.
        onHeightChange?.Invoke(currentBedHeight);
    }

    private void Lower()
    {
        // Validate lowering won't cause overflow past initial position
        if (bed.transform.localPosition.y - raiseRate >= initialPos.y)
        {
            bed.transform.localPosition -= new Vector3(0, raiseRate, 0);
        }
        RecalculateCurrentBedHeight();
        onHeightChange?.Invoke(currentBedHeight);
    }

    private void RecalculateCurrentBedHeight()
    {
        // maxBedHeight must be nonzero. Example: max 0.5, raised 0.25 gives 0.5.
        currentBedHeight = (bed.transform.localPosition.y - initialPos.y) / maxBedHeight;
    }

    private void Bend()
    {
        // Curling clears the flattened latch so flattening can run again.
        flattened = false;

        if (curled)
        {
            return;
        }

        // eulerAngles.x is read back in 0..360, so angleLimits must be in that same range.
        if (topBed.transform.localRotation.eulerAngles.x - curlRate > angleLimits.x)
        {
            topBed.transform.Rotate(Vector3.right * -curlRate, Space.Self);
        }
        else
        {
            // Latches curled so the event fires once until Flatten clears it.
            onCurledFull.Invoke();
            curled = true;
        }

        onAngleChange?.Invoke(topBed.transform.localRotation.eulerAngles.x);
    }

    private void Flatten()
    {
        curled = false;
        if (flattened)
        {
            return;
        }

        // angleLimits.y is the flat limit; the top part rotates in +curlRate steps per frame until
        // the next step would reach it.
        if (topBed.transform.localRotation.eulerAngles.x + curlRate < angleLimits.y)
        {
            topBed.transform.Rotate(Vector3.right * curlRate, Space.Self);
        }
        else
        {
            onFlattened?.Invoke();
            flattened = true;
        }

        onAngleChange?.Invoke(topBed.transform.localRotation.eulerAngles.x);
    }

    public enum RaiseState
    {
        none,
        raising,
        lowering
    }

    public enum CurlState
    {
        none,
        curling,
        flattening
    }
}
