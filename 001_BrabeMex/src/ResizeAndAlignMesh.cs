/*
 * Scales the first child mesh renderer, or a skinned one if there is none, so its world bounds
 * match a box collider's scaled size. It then shifts the renderer vertically so the two bottoms
 * line up.
 */
using UnityEngine;

public class ResizeAndAlignMesh : MonoBehaviour
{
    public void ResizeMeshToBox(BoxCollider boxCollider)
    {
        Renderer r = GetComponentInChildren<MeshRenderer>();

        if (r == null)
        {
            r = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        Vector3 meshSize = r.bounds.size;
        Vector3 boxSize = Vector3.Scale(boxCollider.size, boxCollider.transform.localScale);
        // Per-axis factor. For example, a box of height 2 at local scale 1 and mesh bounds of
        // height 4 give 0.5, halving the renderer's y scale.
        Vector3 size = new Vector3(boxSize.x / meshSize.x, boxSize.y / meshSize.y, boxSize.z / meshSize.z);
        Vector3 newScale = new Vector3(r.transform.localScale.x * size.x, r.transform.localScale.y * size.y, r.transform.localScale.z * size.z);

        r.transform.localScale = newScale;

        // Each bottom is taken as half the scaled height below its transform's position, so only y
        // is moved.
        Vector3 curCenter = r.transform.position - new Vector3(0, meshSize.y * 0.5f * size.y, 0);
        Vector3 targetCenter = boxCollider.transform.position - new Vector3(0, boxSize.y * 0.5f);
        float difference = targetCenter.y - curCenter.y;

        r.transform.position = new Vector3(r.transform.position.x, r.transform.position.y + difference, r.transform.position.z);
    }
}
