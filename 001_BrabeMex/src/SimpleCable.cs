/*
 * Keeps the line's second point on the target, in edit mode too, by converting the target's world
 * position into the line's local space.
 */
using UnityEngine;

[ExecuteAlways]
public class SimpleCable : MonoBehaviour
{
    [SerializeField]
    LineRenderer line;

    [SerializeField]
    Transform target;

    // Update is called once per frame
    void Update()
    {
        if (line && target)
        {
            line.SetPosition(1, line.transform.InverseTransformPoint(target.position));
        }
    }
}
