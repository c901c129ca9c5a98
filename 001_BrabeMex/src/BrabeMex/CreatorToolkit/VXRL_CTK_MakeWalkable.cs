/*
 * Moves this object and its descendants onto the walkable layer at toolkit initialization.
 */
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    public class VXRL_CTK_MakeWalkable : CreatorToolkitBehaviour
    {
        private const int WalkableLayer = 8;

        public override int InitializationOrder => 100;

        protected override void OnInitializeToolkit()
        {
            Apply(gameObject, true);
        }

        private static void Apply(GameObject current, bool isRoot)
        {
            // A descendant with its own MakeWalkable or MakeGrabbable stops the walk, and its
            // whole subtree keeps its layer: for root > A (grabbable) > B, only root changes.
            if (!isRoot &&
                (current.GetComponent<VXRL_CTK_MakeWalkable>() != null ||
                 current.GetComponent<VXRL_CTK_MakeGrabbable>() != null))
            {
                return;
            }

            current.layer = WalkableLayer;

            var currentTransform = current.transform;
            for (int i = 0; i < currentTransform.childCount; i++)
                Apply(currentTransform.GetChild(i).gameObject, false);
        }
    }
}
