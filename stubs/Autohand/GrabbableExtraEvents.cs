// Stands in for Autohand's GrabbableExtraEvents: first grab and last release of the Grabbable beside it.
using UnityEngine;

namespace Autohand
{
    [RequireComponent(typeof(Grabbable))]
    public class GrabbableExtraEvents : MonoBehaviour
    {
        public UnityHandGrabEvent OnFirstGrab = new UnityHandGrabEvent();
        public UnityHandGrabEvent OnLastRelease = new UnityHandGrabEvent();
        Grabbable grabbable;

        void OnEnable()
        {
            grabbable = GetComponent<Grabbable>();
            if (grabbable == null) return;
            grabbable.OnGrabEvent += Grabbed;
            grabbable.OnReleaseEvent += Released;
        }

        void OnDisable()
        {
            if (grabbable == null) return;
            grabbable.OnGrabEvent -= Grabbed;
            grabbable.OnReleaseEvent -= Released;
        }

        void Grabbed(Hand hand, Grabbable grab)
        {
            if (grab.HeldCount() == 1) OnFirstGrab?.Invoke(hand, grab);
        }

        void Released(Hand hand, Grabbable grab)
        {
            if (grab.HeldCount() == 0) OnLastRelease?.Invoke(hand, grab);
        }
    }
}
