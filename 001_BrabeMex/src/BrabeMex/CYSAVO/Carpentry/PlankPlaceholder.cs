/*
 * Marks where a plank of a given size belongs. It sizes its box collider, mesh collider and both
 * mesh filters from plankData's mesh, in the editor too. CheckSize raises onAccept with the
 * collider only for a plank carrying the same data. DisablePlaced deactivates the plank's object.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    /// <summary>
    /// Start and the gizmo drawing also run in edit mode, so placeholders resize as soon as they
    /// are set up in the editor.
    /// </summary>
    [ExecuteAlways]
    public class PlankPlaceholder : MonoBehaviour
    {
        [SerializeField] private BoxCollider placeholderBox;
        [SerializeField] private MeshCollider plankCollider;
        [SerializeField] public MeshFilter placeholderMeshFilter;
        [SerializeField] public MeshFilter actualMeshFilter;
        public bool useHeight;
        public bool useWidth;

        [SerializeField] bool centerOnPlace;
        public bool useLength = true;
        [SerializeField] private DalmebexPlacePoint jpp;
        public WoodenPlankData plankData;

        public UnityEvent<Collider> onAccept;

        void Start()
        {
            ChangeDimensions();
        }

        [Button]
        private void ChangeDimensions()
        {
            // A 2 by 4 by 96 plank names the object "Plank Placeholder: 2 x 4 x 96 ".
            name = string.Format("Plank Placeholder: {0} x {1} x {2} ", plankData.height, plankData.width, plankData.length);

            // The trigger box takes the mesh's local bounds, both size and center, so it covers
            // the plank shape exactly.
            placeholderBox.size = plankData.plankMesh.bounds.size;
            plankCollider.sharedMesh = plankData.plankMesh;
            placeholderBox.center = plankData.plankMesh.bounds.center;
            placeholderMeshFilter.sharedMesh = plankData.plankMesh;
            actualMeshFilter.sharedMesh = plankData.plankMesh;
        }

        public void CheckSize(WoodenPlank plank, Collider col)
        {
            // A plank whose data differs from plankData is rejected, even if its dimensions match.
            if (plankData != plank.data) return;
            onAccept?.Invoke(col);
        }

        public void CheckSize(Collider col)
        {
            // The collider needs an attached rigidbody; a rigidbody without a WoodenPlank is
            // ignored.
            if (!col.attachedRigidbody.TryGetComponent(out WoodenPlank plank)) return;
            CheckSize(plank, col);
        }
        
        void OnDrawGizmosSelected()
        {
            // Draws in the placeholder's own space, so the mesh appears where the placeholder
            // would hold the plank.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.color = Color.red;

            if (placeholderMeshFilter.sharedMesh != null)
                Gizmos.DrawMesh(placeholderMeshFilter.sharedMesh);
        }

        public void DisablePlaced(Rigidbody rb)
        {
            rb.gameObject.SetActive(false);
        }
    }
}
