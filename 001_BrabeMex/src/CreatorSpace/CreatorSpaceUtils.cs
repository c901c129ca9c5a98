/*
 * Helpers for scene objects: a depth-first component search, a combined renderer bounding box,
 * uniform scaling to fit a box built on that bounding box, and a dot-product direction test.
 */
using UnityEngine;
using UnityEngine.XR;

namespace CreatorSpace
{
    public static class CreatorSpaceUtils
    {
        public static T GetComponentInChildrenRecursively<T>(Transform parent) where T : Component
        {
            // The node itself is checked before any child, so the search is pre-order and the
            // first match wins; Unity's bool conversion treats destroyed components as absent.
            var component = parent.GetComponent<T>();
            if (component)
                return component;

            foreach (Transform child in parent)
            {
                component = GetComponentInChildrenRecursively<T>(child);
                if (component)
                    return component;
            }

            return null; // Nothing found !
        }

        /// Calculates the total bounding box of a GameObject based on the bounds of its renderers
        public static Bounds GetTotalBounds(GameObject parent)
        {
            var parentRenderer = parent.GetComponent<Renderer>();
            // Without a renderer on the root, a zero-size box at the root's position seeds the
            // result, so that point always ends up inside.
            var initialBounds = parentRenderer
                ? parentRenderer.bounds
                : new Bounds(parent.transform.position, Vector3.zero);

            var renderers = parent.GetComponentsInChildren<Renderer>();
            var totalBounds = new Bounds(initialBounds.center, initialBounds.size);

            foreach (var renderer in renderers)
            {
                // GetComponentsInChildren also returns the root's own renderer, which already
                // seeded the box.
                if (renderer.gameObject.GetInstanceID() == parent.GetInstanceID()) continue;
                totalBounds.Encapsulate(renderer.bounds);
            }

            return totalBounds;
        }

        /// Scales a prefab in a way that it fills a box you gave it
        public static void ScalePrefab(ref GameObject prefab, BoxCollider box)
        {
            var prefabTotalBounds = GetTotalBounds(prefab);
            // Compares diagonal lengths, not per-axis sizes: a box diagonal of 2 against a prefab
            // diagonal of 4 gives 0.5, halving the current scale on all axes.
            var prefabBoxRatio = box.bounds.size.magnitude / prefabTotalBounds.size.magnitude;
            prefab.transform.localScale *= prefabBoxRatio;
        }

        public static bool IsDirectionInside(Vector3 dir, Vector3 directionToCompare, float threshold)
        {
            // For unit vectors the threshold acts as a cosine: 0.5 accepts directions within 60
            // degrees, exclusive.
            return Vector3.Dot(dir, directionToCompare) > threshold;
        }
    }
}
