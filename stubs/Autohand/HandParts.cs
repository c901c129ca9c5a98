// Stands in for Autohand's small hand and grabbable helpers: trigger areas, grabbable children, pose areas, teleport
// guards, climbables, stabbers, the head's hand stabilizer and StickTo.
using UnityEngine;

namespace Autohand
{
    public class HandTriggerAreaEvents : MonoBehaviour
    {
        public HandType handType = HandType.both;
    }

    public class GrabbableChild : MonoBehaviour
    {
        public Grabbable grabParent;
    }

    public class HandPoseArea : MonoBehaviour { }

    public class HandTeleportGuard : MonoBehaviour { }

    public class Climbable : MonoBehaviour { }

    public class Stabbable : MonoBehaviour { }

    public class Stabber : MonoBehaviour { }

    public class HandStabilizer : MonoBehaviour { }

    // Keeps this object on the object it sticks to.
    public class StickTo : MonoBehaviour
    {
        public GameObject SticksToThisObject;

        void LateUpdate()
        {
            if (SticksToThisObject != null)
                transform.SetPositionAndRotation(SticksToThisObject.transform.position, SticksToThisObject.transform.rotation);
        }
    }
}
