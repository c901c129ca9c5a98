/*
 * Tongs that track the trigger button on every client. Only the client that owns the photon view
 * starts the OnTrigger coroutine, which acts on that state.
 */
using Photon.Pun;
using UnityEngine;

namespace BrabeMex.Experiments
{
    public partial class GrabbingTongs : MonoBehaviourPun
    {
        [SerializeField]
        private Transform raycastTransform;
        [SerializeField]
        private Transform attachTransform;
        [SerializeField]
        private float radius;
        [SerializeField]
        private string[] checkTags;
        [SerializeField]
        private bool copyRotation;

        private Rigidbody _rb;
        private readonly Collider[] _results = new Collider[10];
        private Transform _grabbedObjectOriginalParent;
        private GrabbableNetworkController _grabbedObject;
        private bool _triggerHeld;
        private bool _objectHeld;

        private void Start()
        {
            _rb = GetComponent<Rigidbody>();
        }
        
        public void OnTriggerButton(bool isTriggerDown)
        {
            // This is stored before the ownership check, so non-owners still know whether the
            // trigger is held.
            _triggerHeld = isTriggerDown;
            
            if (!photonView.IsMine)
                return;

            StartCoroutine(OnTrigger());
        }
    }
}
