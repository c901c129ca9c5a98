/*
 * Sizes a visual to match an AR plane and fires events for matching classifications. OnEnable
 * subscribes to the plane's boundaryChanged event. Every change rescales Visual and fires each
 * ClassEvents entry whose classification equals the plane's, so one entry can fire many times.
 * ExtendToFloor stretches the visual down to world height zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

[System.Serializable]
public class PlaneClassEvent
{
    public PlaneClassifications PlaneClass;
    public UnityEvent ClassEvent;
}

public class VXRL_Mixed_Reality_Volume_Visual : MonoBehaviour
{
    [SerializeField]
    Transform Visual;

    [SerializeField]
    ARPlane Plane;

    [Header("Perform Events bases on detected Plane classification")]
    public List<PlaneClassEvent> ClassEvents;

    void SetVisual()
    {
        Debug.Log("PUT IT AT " + Plane.center.ToString());
        Debug.Log("SIZE " + Plane.size.ToString());
        Debug.Log("CLASS " + Plane.classifications.ToString());
        Debug.Log("STATE " + Plane.trackingState.ToString());

        // Plane size x maps to the X scale and size y to Z, with a fixed thickness of 0.01 in Y.
        Vector3 newScale = new Vector3(Plane.size.x, 0.01f, Plane.size.y);
        Visual.localScale = newScale;

        foreach (PlaneClassEvent item in ClassEvents)
        {
            if (item.PlaneClass == Plane.classifications)
            {
                Debug.Log("FIRE EVENT: " + item.PlaneClass.ToString());
                item.ClassEvent?.Invoke();
            }
        }
    }

    void OnEnable()
    {
        Debug.LogWarning("BEGIN " + Plane.trackableId.ToString());
        Plane.boundaryChanged += Plane_boundaryChanged;
    }

    void OnDisable()
    {
        Plane.boundaryChanged -= Plane_boundaryChanged;
    }

    private void Plane_boundaryChanged(ARPlaneBoundaryChangedEventArgs obj)
    {
        Debug.Log("BOUNDARY CHANGED");
        SetVisual();
    }

    /// <summary>
    /// Example: with Visual at world y 0.8, the Y scale becomes 0.8 and the position moves to y
    /// 0.4. The scale is local while the height is read in world space.
    /// </summary>
    public void ExtendToFloor()
    {
        // Reference the current position and scale
        var yPos = Visual.position;
        var height = yPos.y;
        var zScale = Visual.localScale;

        // Halfway between current height and the floor
        var mergeHeight = height / 2f;

        // Set the Y scale component to the new height
        zScale.y = height;

        // Assign the new scale
        Visual.localScale = zScale;

        // Split the difference of the new height representation
        Visual.position = new Vector3(yPos.x, mergeHeight, yPos.z);

    }
}
