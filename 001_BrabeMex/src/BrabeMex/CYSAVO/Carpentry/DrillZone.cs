/*
 * Places a drilling target on a plank and runs the drilling. After the first frame it raycasts for
 * the nearest plank with the wanted reference tag and snaps the hole there. A drill handed in by
 * its bit is locked to matchForDrill, and each onDrill pulse advances a PositionOnLine while
 * driving particles and sound. When the line reaches its end, FinishHole gives the drill back and
 * disables the zone, so later pulses are ignored.
 */
using Autohand;
using RTLTMPro;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class DrillZone : MonoBehaviour
    {
        protected PositionOnLine positionOnLine;
        protected Powerdrill drill;

        [SerializeField] protected Transform hole;
        [SerializeField] protected Transform movingParts;
        [SerializeField] protected Transform matchForDrill;
        [SerializeField] private Transform rayCastPoint;
        [SerializeField] private ReferenceTag validRefTag;

        protected AudioSource audioSource;

        public UnityEvent onBorrowDrill;
        public UnityEvent onReturnDrill;
        /// <summary>
        /// Holds a flat curve at 1, with keys added in Awake.
        /// </summary>
        private AnimationCurve velOverLifetime = new AnimationCurve();

        /// <summary>
        /// Evaluates to a delegate for ReturnDrill, so releasing the grabbed drill hands it back
        /// through the same checks.
        /// </summary>
        protected Action<Powerdrill> onReleaseDrill => ReturnDrill;
        private RaycastHit[] hits;

        protected void Awake()
        {
            positionOnLine = GetComponent<PositionOnLine>();
            audioSource = GetComponent<AudioSource>();
            velOverLifetime.AddKey(0, 1);
            velOverLifetime.AddKey(1, 1);
        }

        void OnEnable()
        {
            positionOnLine.onEnd.AddListener(FinishHole);
            StartCoroutine(SetHoleRoutine());
        }

        void OnDisable()
        {
            positionOnLine.onEnd.RemoveListener(FinishHole);
        }

        public IEnumerator SetHoleRoutine()
        {
            // Delays the cast until the end of the current frame, so objects placed during this
            // frame are where they will end up.
            yield return new WaitForEndOfFrame();
            // The ray starts at rayCastPoint, points along its forward axis and is one unit long.
            if((hits = Physics.RaycastAll(rayCastPoint.position, rayCastPoint.forward, 1)) == null)
            {
                Debug.LogError("No planks hit by drill zone raycast");
                yield break;
            }
            // Hits are tried nearest first, and only the first collider whose UseReferenceTag
            // matches validRefTag is used; any hits behind it are ignored.
            var ordered = hits.OrderBy(hit => hit.distance).ToList();
            foreach (var hit in ordered) {
                if(hit.collider.gameObject.TryGetComponent<UseReferenceTag>(out var refCheck))
                {
                    Debug.Log(hit.collider.name + "has ref tag: " + refCheck.refTag.name + ", looking for " + validRefTag.name);
                    if (validRefTag == refCheck.refTag)
                    {
                        // The moving parts sit 0.0025 units off the surface along its normal, and
                        // the hole faces into the plank.
                        movingParts.transform.position = hit.point + (hit.normal * .0025f);
                        hole.transform.forward = -hit.normal;
                        yield break;
                    }
                }
            } 
        }
        
        public virtual void BorrowDrill(Powerdrill _drill)
        {
            drill = _drill;
            // Kinematic, so physics does not move the drill while it is held at matchForDrill.
            drill.rb.isKinematic = true;
            drill.grabbable.OnReleaseEvent += (Hand hand, Grabbable grabbable) => { onReleaseDrill.Invoke(drill); };
            drill.matchTransform.Match(matchForDrill);
            // Moves the shared particle system to this hole, so the chips emitted in DrillHole
            // appear there.
            DrillZoneParticle.instance.Steal(hole);
            drill.onDrill += DrillHole;
            audioSource.Play();
            onBorrowDrill?.Invoke();
        }

        /// <summary>
        /// Expects the collider's attached rigidbody to carry a DrillBit, which supplies the drill.
        /// </summary>
        public virtual void BorrowDrill(Collider collider)
        {
            Powerdrill _drill = collider.attachedRigidbody.GetComponent<DrillBit>().GetPowerdrill();
            BorrowDrill(_drill);
        }

        /// <summary>
        /// Runs once per onDrill pulse. Pulses are ignored while the zone is disabled, when no
        /// drill is borrowed, or when val is zero or negative.
        /// </summary>
        protected virtual void DrillHole(float val)
        {
            if (!enabled) return;
            if (drill == null) return;
            if (val <= 0) return;

            // At val 1 progress grows by 1.25 units per second, whatever the frame rate.
            positionOnLine.AddToValue(val * Time.deltaTime * 1.25f);
            // Emits five particles per unit of val, rounded; for example, val 0.6 emits 3
            // particles and sets the pitch to 0.8.
            DrillZoneParticle.instance.ps.Emit(new ParticleSystem.EmitParams(), Mathf.RoundToInt(5 * val));
            audioSource.volume = val;
            audioSource.pitch = .5f + (val * .5f);

            if (drill == null || drill.matchTransform == null) return;
            if (matchForDrill == null) return;
            // The drill is re-matched on every pulse, so it follows matchForDrill if that has
            // moved.
            drill.matchTransform.Match(matchForDrill);
        }

        /// <summary>
        /// Wired to the line's onEnd in OnEnable. Disabling the zone afterwards also removes this
        /// listener through OnDisable.
        /// </summary>
        void FinishHole()
        {
            ReturnDrill(drill);
            enabled = false;
        }

        /// <summary>
        /// Only the drill this zone currently holds is released; null or any other drill leaves the
        /// zone unchanged.
        /// </summary>
        public virtual void ReturnDrill(Powerdrill _drill)
        {
            if (_drill == null) return;
            if (_drill != drill) return;
            drill.rb.isKinematic = false;
            drill.grabbable.OnReleaseEvent -= (Hand hand, Grabbable grabbable) => { onReleaseDrill.Invoke(drill); };
            drill.onDrill -= DrillHole;
            drill = null;
            audioSource.Stop();
            onReturnDrill?.Invoke();
        }
    }
}
