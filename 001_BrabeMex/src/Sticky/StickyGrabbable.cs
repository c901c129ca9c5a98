/*
 * Works alongside an Autohand Grabbable. Grabbing makes its rigidbody non-kinematic. A release
 * that leaves it unheld makes it kinematic and may snap it back to the pose recorded at Start:
 * this happens when returnToInitialSpotOnNoStick is set and it is outside any stickyTag collider.
 * Its own trigger collider sets willStick on entering or leaving stickyTag colliders and reports
 * entering or leaving a StickyArea.
 */
using UnityEngine;
using Autohand;

namespace Sticky
{
    [RequireComponent(typeof(Collider))]
    public class StickyGrabbable : MonoBehaviour
    {
        [SerializeField] Grabbable grabbable;

        GameObject initialTransform;
        Collider stickyCollider;
        Rigidbody rigidbody;

        [SerializeField, TagSelector]
        string stickyTag;

        [SerializeField]
        bool returnToInitialSpotOnNoStick = false;

        bool willStick;

        StickyArea stuckTo;

        // Start is called before the first frame update
        void Start()
        {
            rigidbody = grabbable.GetComponent<Rigidbody>();
            stickyCollider = GetComponent<Collider>();

            if (initialTransform == null)
            {
                // An empty GameObject stores the grabbable's starting position and rotation.
                initialTransform = new GameObject(name + "Initial Transform");
                initialTransform.transform.position = grabbable.transform.position;
                initialTransform.transform.rotation = grabbable.transform.rotation;
            }
        }

        public void OnGrab()
        {
            rigidbody.isKinematic = false;
        }

        public void OnRelease()
        {
            // If the grabbable is still held, the release changes nothing.
            if (grabbable.IsHeld())
                return;

            // Kinematic after release, so physics no longer moves it.
            rigidbody.isKinematic = true;

            if(returnToInitialSpotOnNoStick)
            {
                if (!willStick)
                {
                    grabbable.transform.position = initialTransform.transform.position;
                    grabbable.transform.rotation = initialTransform.transform.rotation;
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // A stickyTag collider takes precedence; the StickyArea check runs only for other
            // colliders.
            if (other.CompareTag(stickyTag))
            {
                willStick = true;
            }
            else if ((stuckTo = other.GetComponent<StickyArea>()) != null)
            {
                stuckTo.DroppedInArea(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag(stickyTag))
            {
                willStick = false;
            }
            else if(other.gameObject == stuckTo?.gameObject)
            {
                stuckTo.RemovedFromArea(this);
            }
        }


    }
}
