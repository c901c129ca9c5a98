/*
 * When the object is selected in the editor, draws its Renderer's bounds as a blue wire cube.
 */
using UnityEngine;

public class DrawRendererBounds : MonoBehaviour
{
    public void OnDrawGizmosSelected()
    {
        Renderer r = GetComponent<Renderer>();
        if (r == null)
            return;

        Bounds b = r.bounds;
        // The bounds are already in world space, so the identity matrix keeps them from being
        // transformed again.
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(b.center, b.extents * 2f);
    }
}
