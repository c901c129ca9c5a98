/*
 * Fills a MonoCondition with the flags of plank placeholders found inside a box. Placeholders are
 * found by overlapping the box around gizmoBox. This runs on enable when setPlanksToBePlaced is
 * set, or from an inspector button.
 */
using NaughtyAttributes;
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Joist : MonoBehaviour
    {
        public Vector3 boxSize = new Vector3(.1f, .1f, .3f);
        [SerializeField] private bool setPlanksToBePlaced = true;

        private MonoCondition planksToBePlaced;

        public Transform gizmoBox;

        void OnEnable()
        {
            planksToBePlaced = GetComponent<MonoCondition>();
            if(setPlanksToBePlaced) SetPlanksToBePlaced();
        }

        [Button]
        private void EditorSetPlanksToBePlaced()
        {
            planksToBePlaced = GetComponent<MonoCondition>();
            SetPlanksToBePlaced();
        }

        public void SetPlanksToBePlaced()
        {
            // Half extents are gizmoBox.lossyScale times half of boxSize. A unit scale with the
            // default size gives (0.05, 0.05, 0.15). The mask -1 takes all layers, and trigger
            // colliders are included.
            Collider[] cols = Physics.OverlapBox(gizmoBox.position, Vector3.Scale(gizmoBox.lossyScale, boxSize / 2), gizmoBox.rotation, -1, QueryTriggerInteraction.Collide);
            // Cleared first, so repeated calls do not leave flags from earlier overlaps.
            planksToBePlaced.flags.Clear();
            foreach (Collider col in cols)
            {
                if (col == null) continue;
                // Each collider's parent needs to be the placeholder, and a collider with no
                // parent is skipped.
                if (col.transform.parent != null &&
                    col.transform.parent.TryGetComponent(out PlankPlaceholder placeholder) &&
                    placeholder.TryGetComponent(out MonoFlag flag))
                {
                    planksToBePlaced.flags.Add(flag);
                }
            }
            // Subscribes only after the list is complete.
            planksToBePlaced.SubscribeToFlags();
        }
    }
}
