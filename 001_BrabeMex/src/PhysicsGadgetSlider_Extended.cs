/*
 * Turns the slider's offset from its start position, along the joint's unlocked axes, into a
 * signed fraction of the joint's linear limit. Change events fire each frame in which that value
 * differs from the last one sent.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class PhysicsGadgetSlider_Extended : PhysicsGadgetSlider

{
    public UnityEvent<float> SliderAxisChange,SliderAxisMagnitude;

    public float currentValue;
    private float lastValue = 0;
    private Vector3 limitAxis;
    protected override void Start()
    {
        base.Start();
        // Each unlocked axis gets 1 and each locked axis 0, so scaling by this mask ignores
        // movement along locked axes.
        limitAxis=new Vector3(
            joint.xMotion == ConfigurableJointMotion.Locked ? 0:1,
            joint.yMotion == ConfigurableJointMotion.Locked ? 0:1,
            joint.zMotion == ConfigurableJointMotion.Locked ? 0:1);
        // Stores the start position with locked axes zeroed, in the same form Update measures.
        axisPos = Vector3.Scale(transform.localPosition,limitAxis);
    }
    // Update is called once per frame
    void Update ()
    {
        bool positive = true;
        Vector3 currentAxisPos = Vector3.Scale(transform.localPosition,limitAxis);
        currentValue = Vector3.Distance(axisPos, currentAxisPos) / joint.linearLimit.limit;
       
        // Moving to a larger coordinate on any free axis makes the value negative unless
        // invertValue is set; with limit 0.1, moving 0.05 up y gives -0.5.
        if (axisPos.x < currentAxisPos.x || axisPos.y < currentAxisPos.y || axisPos.z < currentAxisPos.z)
            positive = false;

        if (invertValue)
            positive = !positive;

        if (!positive)
            currentValue *= -1;

        if (lastValue != currentValue)
        {
            SliderAxisChange?.Invoke(currentValue);
            SliderAxisMagnitude?.Invoke(Mathf.Abs(currentValue));
            lastValue = currentValue;
        }
    }
}
