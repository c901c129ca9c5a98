/*
 * Screw-driving version of DrillZone. On enable it places its screw object at the hole and listens
 * for the end of the line. The drill is found through a Screw on the entering rigidbody, and each
 * pulse advances the line with sound but no particles. At the end, FinishScrew shows the placed
 * screw, hides the bit's screw, returns the drill and disables the zone.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class DriverZone : DrillZone
    {
        [SerializeField] private GameObject screw;

        private void OnEnable()
        {
            positionOnLine.onEnd.AddListener(FinishScrew);
            screw.transform.position = hole.transform.position;
            screw.transform.forward = hole.transform.forward;
        }

        private void OnDisable()
        {
            positionOnLine.onEnd.RemoveListener(FinishScrew);
        }

        void FinishScrew()
        {
            screw.SetActive(true);
            // Must run before ReturnDrill, because ReturnDrill clears the drill field.
            drill.driverBit.RemoveScrew();
            ReturnDrill(drill);
            enabled = false;
        }

        /// <summary>
        /// Rigidbodies without a Screw are ignored; the drill is reached through the screw's
        /// driverBit.
        /// </summary>
        public override void BorrowDrill(Collider collider)
        {
            Rigidbody rb = collider.attachedRigidbody;
            if (!rb.TryGetComponent(out Screw screw)) return;
            Powerdrill _drill = screw.driverBit.GetPowerdrill();
            BorrowDrill(_drill);
        }

        /// <summary>
        /// Unlike the base version, this one does not move the particle system and does not raise
        /// onBorrowDrill.
        /// </summary>
        public override void BorrowDrill(Powerdrill _drill)
        {
            drill = _drill;
            drill.rb.isKinematic = true;
            drill.grabbable.OnReleaseEvent += (Hand hand, Grabbable grabbable) => { onReleaseDrill.Invoke(drill); };
            drill.matchTransform.Match(matchForDrill);
            drill.onDrill += DrillHole;
            audioSource.Play();
        }

        protected override void DrillHole(float val)
        {
            if (!enabled) return;
            if (drill == null) return;
            if (val <= 0) return;

            positionOnLine.AddToValue(val * Time.deltaTime * 1.25f);
            audioSource.volume = val;
            audioSource.pitch = .5f + (val * .5f);

            if (drill == null || drill.matchTransform == null) return;
            if (matchForDrill == null) return;
            drill.matchTransform.Match(matchForDrill);
        }
    }
}
