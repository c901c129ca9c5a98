/*
 * Builds a CreatorToolkitVolumeTrigger during toolkit initialization and gives it the four
 * inspector events, a resolver and a filter. The resolver maps a collider to the object that
 * carries Tags, and the filter accepts that object when it has any listed tag. The component then
 * forwards its enable, disable and LateUpdate calls to the volume. Before initialization the
 * volume is null, so those calls do nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.CreatorToolkit;
using BrabeMex.Misc;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Trigger volume that fires UnityEvents when a tagged object enters and leaves.
    /// The object must be tagged with one of the assigned Tag Filter tags using the Tags script.
    /// Four events are provided: called On Any Entered, On Any Exited, On First Entered (first tagged object enters an empty volume), and 
    /// On Last Exited (last tagged object exits the volume).
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class VXRL_CTK_ObjectTrigger : CreatorToolkitBehaviour
    {
        [SerializeField]
        private string[] tagFilter = System.Array.Empty<string>();

        [SerializeField]
        private UnityEvent anyEntered = new UnityEvent();

        [SerializeField]
        private UnityEvent anyExited = new UnityEvent();

        [SerializeField]
        private UnityEvent firstEntered = new UnityEvent();

        [SerializeField]
        private UnityEvent lastExited = new UnityEvent();

        private CreatorToolkitVolumeTrigger volume;

        public override int InitializationOrder => 400;

        protected override void OnInitializeToolkit()
        {
            // watchTagChanges is true here, while the player trigger passes false. The filter
            // reads tags, which VXRL_CTK_Tags can add or remove at runtime.
            volume = new CreatorToolkitVolumeTrigger(
                this, anyEntered, anyExited, firstEntered, lastExited,
                ResolveTaggedObject, MatchesFilter,
                watchTagChanges: true, localPresenceChanged: null);
            volume.Initialize();
        }

        /// <summary>
        /// A null or empty filter accepts nothing, and empty entries are skipped. One matching tag
        /// is enough: with the filter {"Ball", ""}, an object tagged Ball passes.
        /// </summary>
        private bool MatchesFilter(GameObject target)
        {
            if (target == null || tagFilter == null || tagFilter.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < tagFilter.Length; i++)
            {
                string tag = tagFilter[i];

                if (!string.IsNullOrEmpty(tag) && target.IsTaggedAs(tag))
                {
                    return true;
                }
            }

            return false;
        }

        // The collider can sit below the object that carries the Tags component, so walk up to it.
        // Without one, fall back to the attached rigidbody's object, then the collider's own.
        private static GameObject ResolveTaggedObject(Collider other)
        {
            Transform current = other.transform;

            while (current != null)
            {
                // The search starts at the collider's own object, and the first ancestor that has
                // Tags wins.
                if (current.TryGetComponent(out BrabeMex.Misc.Tags.Tags tags))
                {
                    return current.gameObject;
                }

                current = current.parent;
            }

            // Reached only when no object from the collider up to the root carries a Tags
            // component.
            Rigidbody rigidbody = other.attachedRigidbody;

            return rigidbody != null ? rigidbody.gameObject : other.gameObject;
        }

        private void OnEnable()
        {
            volume?.OnHostEnabled();
        }

        private void OnDisable()
        {
            volume?.OnHostDisabled();
        }

        private void LateUpdate()
        {
            volume?.Poll();
        }
    }
}
