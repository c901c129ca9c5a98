using UnityEngine;

/// <summary>
/// A see-through copy of an object (original) that shows where it goes: its meshes, drawn with
/// the placeholder material, in a child named after the original. Highlighting swaps in the
/// highlight material.
/// </summary>
public class PlaceholderMesh : MonoBehaviour
{
    public GameObject original;
    public Material placeholderMaterial;
    public Material highlightMaterial;

    /// <summary>The generated copy; rebuilt by GenerateMesh.</summary>
    public GameObject copy;

    /// <summary>
    /// Rebuilds the copy from the original's meshes, keeping their poses relative to the
    /// original. With colliders, each part also gets a convex trigger collider of its mesh, so the
    /// copy reports what overlaps it.
    /// </summary>
    public void GenerateMesh(bool withColliders)
    {
        if (copy) Destroy(copy);
        if (!original) return;

        copy = new GameObject(original.name);
        copy.transform.SetParent(transform, false);
        Vector3 originalScale = original.transform.lossyScale;
        copy.transform.localScale = originalScale;
        foreach (var filter in original.GetComponentsInChildren<MeshFilter>())
        {
            var part = new GameObject(filter.name);
            part.transform.SetParent(copy.transform, false);
            part.transform.localPosition = original.transform.InverseTransformPoint(filter.transform.position);
            part.transform.localRotation = Quaternion.Inverse(original.transform.rotation) * filter.transform.rotation;
            Vector3 partScale = filter.transform.lossyScale;
            part.transform.localScale = new Vector3(partScale.x / originalScale.x, partScale.y / originalScale.y, partScale.z / originalScale.z);
            part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = placeholderMaterial;
            if (!withColliders) continue;
            var meshCollider = part.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = filter.sharedMesh;
            meshCollider.convex = true;
            meshCollider.isTrigger = true;
        }
    }

    public void OnHighlight() => SetMaterial(highlightMaterial);

    public void OnStopHighlight() => SetMaterial(placeholderMaterial);

    void SetMaterial(Material material)
    {
        if (!copy) return;
        foreach (var meshRenderer in copy.GetComponentsInChildren<MeshRenderer>())
            meshRenderer.sharedMaterial = material;
    }
}
