/*
 * Builds a MeshCollider from the LineRenderer's baked mesh at Start and adds the collider if it is
 * missing. GenerateMeshCollider is public, so it can be rerun after the line changes.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineRendererCollider : MonoBehaviour
{
    public LineRenderer Line;
    public Vector3[] InitialState = new Vector3[1];

    void Start()
    {
        Line = GetComponent<LineRenderer>();
        GenerateMeshCollider();
    }

    public void GenerateMeshCollider()
    {
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (null == meshCollider)
            meshCollider = gameObject.AddComponent<MeshCollider>();

        Mesh mesh = new Mesh();
        Line.BakeMesh(mesh, true);

        int[] indices = mesh.GetIndices(0);
        // The index list is doubled: the original triangles, then the same indices reversed.
        // Reversing flips each triangle's winding, so both faces of the flat ribbon get triangles;
        // [0,1,2] becomes [0,1,2,2,1,0].
        int[] meshTriangles = new int[indices.Length * 2];
        int last = indices.Length - 1;
        for (int i = 0; i < indices.Length; ++i)
        {
            meshTriangles[i] = indices[i];
            meshTriangles[indices.Length + i] = indices[last - i];
        }
        mesh.SetIndices(meshTriangles, MeshTopology.Triangles, 0);
        meshCollider.sharedMesh = mesh;
    }
}
