/*
 * Standalone weight display that tracks AlgebraScaleObjects through public collider handlers,
 * adding or subtracting each object's GetMass. Each frame it eases a PositionOnLine toward the
 * total weight as a fraction of maximumWeight and prints the total.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AlgebraScalesFloorScale : MonoBehaviour
{
    [SerializeField]
    private float maximumWeight = 9000f;

    private List<AlgebraScaleObject> objectsOnScale = new List<AlgebraScaleObject>();
    private float currentWeight;

    [SerializeField]
    private TextMeshPro tmp;

    private PositionOnLine positionOnLine;

    private void Awake()
    {
        positionOnLine = GetComponent<PositionOnLine>();
    }

    private void Update()
    {
        SetScalePosition();
        tmp.text = $"{currentWeight:0} kg";
    }

    public void EnterScale(Collider other)
    {
        if (other.attachedRigidbody == null) return;

        if (!other.attachedRigidbody.TryGetComponent<AlgebraScaleObject>(out var scaleObj)) return;
        // An object is counted once even when several of its colliders enter, since the lookup
        // goes through the attached rigidbody.
        if (objectsOnScale.Contains(scaleObj)) return;

        currentWeight += scaleObj.GetMass();
        objectsOnScale.Add(scaleObj);
    }

    public void ExitScale(Collider other)
    {
        if (other.attachedRigidbody == null) return;

        if (!other.attachedRigidbody.TryGetComponent<AlgebraScaleObject>(out var scaleObj)) return;
        if (!objectsOnScale.Contains(scaleObj)) return;

        currentWeight -= scaleObj.GetMass();
        objectsOnScale.Remove(scaleObj);
    }

    private void SetScalePosition()
    {
        // Moves a quarter of the remaining distance each frame: at 4500 of 9000 the target is 0.5,
        // so from 0 the value goes to 0.125, then about 0.22. The easing speed therefore depends
        // on frame rate.
        positionOnLine.ChangeValue(Mathf.Lerp(positionOnLine.GetValue, currentWeight / maximumWeight, .25f));
    }
}
