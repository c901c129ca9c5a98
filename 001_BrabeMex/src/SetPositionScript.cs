/*
 * Places this object at TargetObject's position plus Offset when enabled and, unless
 * OnlyDoItAtStart is set, again every LateUpdate so it trails the target after that frame's
 * movement.
 */
using UnityEngine;

public class SetPositionScript : MonoBehaviour
{
    [SerializeField]
    private Transform TargetObject;
    [SerializeField]
    private Vector3 Offset;
    [SerializeField]
    private bool OnlyDoItAtStart;

    void OnEnable()
    {
        this.transform.position = TargetObject.position + Offset;
    }

    void LateUpdate()
    {
        if(!OnlyDoItAtStart)
        {
            this.transform.position = TargetObject.position + Offset;
        }
    }
}
