/*
 * Groups the rigidbody, grabbable, pLoc and Obi rope of one EKG wire for other scripts.
 */
using Autohand;
using Obi;
using UnityEngine;

public class EKGWire : MonoBehaviour
{
    public Rigidbody body;
    public Grabbable grab;
    public RememberTransform pLoc;
    public ObiRope rope;
}
