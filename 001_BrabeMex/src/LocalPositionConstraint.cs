/*
 * Constrains the local position every frame. Frozen axes are reset to the position recorded at
 * Start. When limits are on, each axis is then clamped between a minimum and maximum, given either
 * as vectors or as two transforms converted into the parent's space. SetNewPos moves the object
 * and the frozen reference together; SetLimits, SetMin and SetMax also switch clamping on.
 */
using NaughtyAttributes;
using UnityEngine;

public class LocalPositionConstraint : MonoBehaviour
{
    [SerializeField] public bool freezeX, freezeY, freezeZ, useMinMaxPosition;

    [HideIf(nameof(useTransformsForMinMax))]
    [SerializeField] public Vector3 minPosition = new(float.MinValue, float.MinValue, float.MinValue);

    [HideIf(nameof(useTransformsForMinMax))]
    [SerializeField] public Vector3 maxPosition = new(float.MaxValue, float.MaxValue, float.MaxValue);

    /// <summary>
    /// Reference for frozen axes; only Start and SetNewPos change it.
    /// </summary>
    private Vector3 initPos;

    [ShowIf(nameof(useMinMaxPosition))]
    [SerializeField] private bool useTransformsForMinMax;

    [ShowIf(nameof(useTransformsForMinMax))]
    [SerializeField] private Transform minTransform;

    [ShowIf(nameof(useTransformsForMinMax))]
    [SerializeField] private Transform maxTransform;

    private void Start()
    {
        initPos = transform.localPosition;
    }
 
    private void Update()
    {
       Vector3 newPos = transform.localPosition;
       // Freezing runs before clamping, so a clamp can still move a frozen axis when initPos lies
       // outside the limits.
       if(freezeX) 
        {
            newPos.x = initPos.x;
        }

        if(freezeY) 
        {
            newPos.y = initPos.y;
        }

        if(freezeZ) 
        {
            newPos.z = initPos.z;
        }

        if (useMinMaxPosition)
        {
            if (useTransformsForMinMax==true)
            {
                // The transforms' positions are brought into the parent's space so they compare
                // with localPosition; without a parent, world space is already that space.
                Vector3 localMinTransform = transform.parent != null ? transform.parent.InverseTransformPoint(minTransform.position) : minTransform.position;
                Vector3 localMaxTransform = transform.parent != null ? transform.parent.InverseTransformPoint(maxTransform.position) : maxTransform.position;
                
                // Each axis is clamped on its own, so the box runs between the two transforms'
                // coordinates on every axis.
                newPos.x = Mathf.Clamp(newPos.x, localMinTransform.x, localMaxTransform.x);
                newPos.y = Mathf.Clamp(newPos.y, localMinTransform.y, localMaxTransform.y);
                newPos.z = Mathf.Clamp(newPos.z, localMinTransform.z, localMaxTransform.z);
            }
            else
            {
                newPos.x = Mathf.Clamp(newPos.x, minPosition.x, maxPosition.x);
                newPos.y = Mathf.Clamp(newPos.y, minPosition.y, maxPosition.y);
                newPos.z = Mathf.Clamp(newPos.z, minPosition.z, maxPosition.z);
            }
        }
       
       transform.localPosition = newPos;
    }

    public void SetNewPos(Vector3 newPos)
    {
        // Updating initPos too keeps frozen axes at the new value instead of snapping back next
        // frame.
        initPos=newPos;
        transform.localPosition=newPos;
    }

    public void SetLimits(Vector3 minPosition,Vector3 maxPosition)
    {
        this.minPosition=minPosition;
        this.maxPosition=maxPosition;

        useMinMaxPosition=true;
    }

    public void SetMin(Vector3 minPosition)
    {
        this.minPosition=minPosition;
        useMinMaxPosition=true;
    }

    public void SetMax(Vector3 maxPosition)
    {
        this.maxPosition=maxPosition;
        useMinMaxPosition=true;
    }
}
