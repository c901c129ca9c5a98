/*
 * Marks a spot on a plank where a tool can work. When enabled, it waits for the end of the frame,
 * casts a ray from rayCastPoint and snaps movingParts and hole onto the nearest surface that has
 * the matching reference tag. BorrowTool takes a tool, makes it kinematic, matches it to
 * matchForTool, hooks its release and use events and raises onBorrowTool. ReturnTool unhooks all
 * of that and raises onReturnTool. Releasing the tool returns it, and FinishHole returns it and
 * disables the zone so later borrows are ignored.
 */
using Autohand;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class ToolZone : MonoBehaviour
    {
        protected Tool tool;

        [SerializeField] protected Transform hole;
        [SerializeField] protected Transform movingParts;
        [SerializeField] protected Transform matchForTool;
        [SerializeField] Transform rayCastPoint;
        [SerializeField] ReferenceTag validRefTag;

        public UnityEvent onBorrowTool;
        public UnityEvent onReturnTool;

        private void OnEnable()
        {
            StartCoroutine(SetHoleRoutine());
        }

        private void OnDisable()
        {
        }

        RaycastHit[] hits;

        public IEnumerator SetHoleRoutine()
        {
            yield return new WaitForEndOfFrame();

            if ((hits = Physics.RaycastAll(rayCastPoint.position, rayCastPoint.forward, 1f)) != null)
            {
                // Hits are walked nearest first. Untagged hits and hits with the wrong tag are
                // skipped, and the first valid one ends the routine.
                foreach (RaycastHit hit in hits.OrderBy(hit => hit.distance).ToList())
                {
                    if (hit.collider.gameObject.TryGetComponent(out UseReferenceTag hitTag))
                    {
                        Debug.Log($"{hit.collider.name}has ref tag: {hitTag.refTag.name}, looking for {validRefTag.name}");
                        if (validRefTag != hitTag.refTag) { continue; }
                        // The 0.0025 offset along the normal keeps the parts just above the
                        // surface. The hole's forward points into the plank.
                        movingParts.transform.position = hit.point + (hit.normal * 0.0025f);
                        hole.transform.forward = -hit.normal;
                        yield break;
                    }
                }
            }
            else
            {
                Debug.LogError("No planks hit by Tool zone raycast");
            }
        }

        public void BorrowTool(Tool _tool)
        {
            // A disabled zone, such as one that FinishHole has ended, refuses new tools.
            if (!enabled) { return; }

            // Any tool already borrowed is returned first, so only one stays hooked.
            ReturnTool();

            tool = _tool;
            tool.rb.isKinematic = true;

            tool.grabbable.OnReleaseEvent += OnToolRelease;

            tool.matchTransform.Match(matchForTool);

            tool.onUse += OnUse;

            onBorrowTool?.Invoke();
        }

        public void BorrowTool(Collider collider)
        {
            // The Tool is looked up on the collider's attached Rigidbody, so colliders on a tool's
            // child objects also work.
            if (collider.attachedRigidbody.TryGetComponent(out Tool _tool))
            {
                BorrowTool(_tool);
            }
        }

        void FinishHole()
        {
            ReturnTool();
            enabled = false;
        }

        void OnToolRelease(Hand hand, Grabbable grabbable)
        {
            ReturnTool();
        }

        public virtual void ReturnTool()
        {
            // Returning does nothing when no tool is borrowed, so BorrowTool can call it every
            // time.
            if (tool == null) { return; }
            tool.rb.isKinematic = false;

            tool.onUse -= OnUse;
            tool.grabbable.OnReleaseEvent -= OnToolRelease;

            tool = null;

            onReturnTool?.Invoke();
        }

        /// <summary>
        /// Empty hook that runs on each trigger press of the borrowed tool. Subclasses override it
        /// to act on use.
        /// </summary>
        protected virtual void OnUse(InputAction.CallbackContext ctx)
        {

        }
    }
}
