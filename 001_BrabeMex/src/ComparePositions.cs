/*
 * Feeds the threshold reader the distance between a mark and a target, recomputed on enable and on
 * each TargetChanged call. The mark falls back to the main camera.
 */
using UnityEngine;

public class ComparePositions : ThresholdReader
{
    [SerializeField] Transform mark;
    [SerializeField] Transform target;
    [SerializeField, Range(0, 1)] float myVal;

    internal override void Awake()
    {
        base.Awake();

        if (!mark)
            mark = Camera.main.transform;

        myVal = value;
    }

    private void OnEnable()
    {
        TargetChanged(0);
    }

    public void TargetChanged(float value)
    {
        if (!enabled)
            return;

        float distance = (mark.position - target.position).magnitude;
        Value = distance;
        myVal = Value;
    }
}
