using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using static System.Math;

namespace BrabeMex.Fluids
{
    /// <summary>
    ///     All pouring feasibility is calculated here both on single player mode and in multiplayer
    /// </summary>
    public class PourableFluid : MonoBehaviour
    {
        /// <summary>
        /// Read by other components when scaling the amount poured.
        /// </summary>
        public float pourMultiplyer = 1f;

        [SerializeField] private float sphereCastRad = 0.005f;
        private readonly RaycastHit[] _results = new RaycastHit[5];
        /// <summary>
        /// Two pairs of sets alternate every physics step, so the set handed to the container last
        /// step is not cleared while this step fills the other one.
        /// </summary>
        private readonly HashSet<FluidContainer> _pourIntoBufferA = new();
        private readonly HashSet<FluidContainer> _pourIntoBufferB = new();
        private readonly HashSet<FluidContainer> _failPourBufferA = new();
        private readonly HashSet<FluidContainer> _failPourBufferB = new();
        private bool _useFirstBuffer = true;

        /// <summary>
        /// Only shown in the inspector when overrideDistance is set.
        /// </summary>
        [ShowIf("overrideDistance")] [SerializeField] private float _distance = 0.1f;

        [SerializeField] private float containerOpeningRadius;
        [SerializeField] private LayerMask objectMask;
        [SerializeField] private bool pourWithoutGrab;
        [SerializeField] private Transform pourLocation;
        public bool pourThroughBottom;
        [SerializeField] private bool overrideDistance;

        private GrabbableNetworkController _grabNetworked;
        private Autohand.Grabbable _grabSingle;
        private bool _failPouring;
        private Transform _par;
        private Transform _selfTransform;
        public HashSet<string> RecentlyPoured;

        public FluidContainer FluidContainer { get; private set; }

        private bool HeldBool
        {
            get
            {
                // Networked grab state takes priority; without it the local Auto Hand grab
                // decides.
                if (!_grabNetworked) return _grabSingle && _grabSingle.IsHeld();
                return _grabNetworked.IsHeldNetworked;
            }
        }

        public bool IsPouring { get; private set; }

        private void Start()
        {
            _selfTransform = transform;
            _par = _selfTransform;
            FluidContainer = GetComponentInParent<FluidContainer>();
            _grabNetworked = GetComponentInParent<GrabbableNetworkController>();
            _grabSingle = GetComponentInParent<Autohand.Grabbable>();
            if (_grabNetworked)
                _par = _grabNetworked.transform;
            else if (_grabSingle)
                _par = _grabSingle.transform;
            // Recreated on Start and cleared when a pour ends, so it only holds names from the
            // current pour.
            RecentlyPoured = new HashSet<string>();
        }

        private void FixedUpdate()
        {
            // Standard checks
            if (!FluidContainer) return;

            HashSet<FluidContainer> pourIntoBuffer;
            HashSet<FluidContainer> failPourBuffer;
            if (_useFirstBuffer)
            {
                pourIntoBuffer = _pourIntoBufferA;
                failPourBuffer = _failPourBufferA;
            }
            else
            {
                pourIntoBuffer = _pourIntoBufferB;
                failPourBuffer = _failPourBufferB;
            }

            _useFirstBuffer = !_useFirstBuffer;

            pourIntoBuffer.Clear();
            failPourBuffer.Clear();

            // A fluidContainer that is empty cannot pour
            if ((!FluidContainer.infiniteSource &&
                 (!(FluidContainer.FluidMl() > 0f) || !FluidContainer.GetEmptyingEnabled)) ||
                // No grab, no pour
                !pourWithoutGrab && !HeldBool)
            {
                // If we aren't pouring, but our pour location has been moved, set it back accordingly
                if (pourLocation.localPosition.z > float.Epsilon)
                    pourLocation.localPosition = Vector3.zero;
            }
            // Are we close enough to our target to pour something?
            else if (Vector3.Dot(_par.up, pourThroughBottom ? Vector3.up : Vector3.down) > 0.35f)
            {
                // Pour location were supposed to be at
                if (Abs(pourLocation.localPosition.z - containerOpeningRadius) > Mathf.Epsilon)
                    pourLocation.localPosition = new Vector3(0, 0, containerOpeningRadius);

                // Raycast
                var position = pourLocation.position;
                // Faces straight down from the spout, then only the yaw is kept so the cast origin
                // stays level.
                _selfTransform.LookAt(position + Vector3.down);
                _selfTransform.localEulerAngles =
                    new Vector3(0, _selfTransform.localEulerAngles.y, 0);
                // Origin is lifted by one radius so a target touching the spout is still hit; at
                // most five hits are kept.
                var results = Physics.SphereCastNonAlloc(position + _selfTransform.up * sphereCastRad,
                    sphereCastRad,
                    Vector3.down, _results, _distance, objectMask, QueryTriggerInteraction.Collide);

                // If we have a successful pour hit, goes through list and find all fluid containers to add the
                // fluid too.
                var thisObj = FluidContainer.gameObject;
                for (var i = 0; i < results; i++)
                {
                    // The collider we are hitting with the raycast
                    var targetObj = _results[i].collider;

                    // Safeguard against ray spam
                    if (!targetObj) continue;

                    // Pour rigidbodies first, parent objects with attached rigid body generally hold the
                    // script
                    var targetRigidBody = targetObj.attachedRigidbody;

                    // Get gameobject of target rigidbody
                    var rbGameObj = targetRigidBody ? targetRigidBody.gameObject : targetObj.gameObject;

                    // Safeguard against ray spam part 2
                    if (!rbGameObj || rbGameObj == thisObj) continue;

                    // Is the target pourable
                    if (!rbGameObj.IsTaggedAs(SpecialTags.POUR_FILL_CONTAINER)) continue;

                    // Is the target filling containers accepting a pour
                    if (!rbGameObj.TryGetComponent<FluidContainer>(out var fluidContainer)) continue;
                    // Containers with filling disabled are ignored rather than treated as full.
                    if (!fluidContainer.GetFillingEnabled) continue;

                    // Make sure the target is upright
                    if (!(Vector3.Dot(fluidContainer.transform.up, Vector3.up) > 0.35f))
                        continue;

                    // Add target to buffer
                    if (fluidContainer.GetFullPourBool)
                        failPourBuffer.Add(fluidContainer);
                    else
                        pourIntoBuffer.Add(fluidContainer);

                    // If its a funnel we need to do some special juggling
                    if (rbGameObj.IsTaggedAs("funnel"))
                    {
                        // A funnel takes the whole pour: anything collected earlier is discarded
                        // and the loop stops.
                        pourIntoBuffer.Clear();
                        failPourBuffer.Clear();
                        if (fluidContainer.GetFullPourBool)
                        {
                            failPourBuffer.Add(fluidContainer);
                            break;
                        }

                        pourIntoBuffer.Add(fluidContainer);
                        break;
                    }
                }
            }
            else
            {
                // If we aren't pouring, but our pour location has been moved, set it back accordingly
                if (pourLocation.localPosition.z > float.Epsilon)
                    pourLocation.localPosition = Vector3.zero;
            }

            // Do failed pour events
            if (failPourBuffer.Count > 0)
            {
                // The flag lets the fail list be cleared exactly once when the failing target goes
                // away.
                _failPouring = true;
                FluidContainer.FailedPourList(failPourBuffer);
            }
            else if (_failPouring)
            {
                _failPouring = false;
                FluidContainer.EmptyFailPourList();
            }

            // Do pour events
            // We need these separate due to how particles spawn from fluidContainer objects
            if (pourIntoBuffer.Count > 0)
            {
                // EmptyPourList is only called on the step the pour stops, not every idle step.
                IsPouring = true;
                FluidContainer.PourList(pourIntoBuffer);
            }
            else if (IsPouring)
            {
                IsPouring = false;
                FluidContainer.EmptyPourList();
                if (RecentlyPoured != null)
                    RecentlyPoured.Clear();
                else
                    RecentlyPoured = new HashSet<string>();
            }
        }

        public void ChangePourMultiplier(float mult)
        {
            pourMultiplyer = mult;
        }
    }
}
