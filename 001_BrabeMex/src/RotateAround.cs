/*
 * Each frame the transform is reset to its starting local pose and then offset by an amount equal
 * to one minus the weight of the constraint's first source. When there is a second source that is
 * not under a Wheel, it first rotates around the skinned mesh's bounds centre by twice the negated
 * parent z angle. The fixed local offset is always added afterwards.
 */
using UnityEngine;
using UnityEngine.Animations;

public class RotateAround : MonoBehaviour
{
    public ParentConstraint constraint;
    public SkinnedMeshRenderer r;
    private Vector3 startRotation;
    private Vector3 startPosition;

    void Start()
    {
        startPosition = transform.localPosition;
        startRotation = transform.localEulerAngles;
    }
    void Update()
    {
        // A first-source weight of 1 gives 0, so no rotation and no offset are applied.
        var amount = 1 - constraint.GetSource(0).weight;
            transform.localPosition = startPosition;
            transform.localEulerAngles = startRotation;
        if(constraint.sourceCount > 1)
        {
            if(constraint.GetSource(1).sourceTransform.gameObject.GetComponentInParent<Wheel>() == null)
            {
                transform.RotateAround(r.bounds.center, transform.forward, transform.parent.localEulerAngles.z * -2 * amount);
            }
        }
        transform.localPosition += new Vector3(0.04f, 0,0.02f) * amount;
    }
}
