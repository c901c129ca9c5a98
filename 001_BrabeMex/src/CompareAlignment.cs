/*
 * Feeds the threshold reader the dot product of the forward vectors of a mark and a target. The
 * mark falls back to the main camera.
 */
using UnityEngine;

public class CompareAlignment : ThresholdReader
{
    [SerializeField] Transform mark;
    [SerializeField] Transform target;
    [SerializeField] bool invert;
    [SerializeField, Range(0, 1)] float myVal;

    internal override void Awake()
    {
        if (!mark)
            mark = Camera.main.transform;

        TargetChanged(0);
        myVal = value;
        base.Awake();
    }

    public void TargetChanged(float value)
    {
        if (!enabled)
            return;

        // Unit forward vectors give 1 when they face the same way, 0 at right angles and -1 when
        // opposite. invert flips the sign.
        float alignment = Vector3.Dot(mark.forward, target.forward);
        Debug.Log("TargetChanged " + alignment.ToString());
        Value = invert ? -alignment : alignment;
        myVal = Value;
    }

    private void OnEnable()
    {
    }
}
