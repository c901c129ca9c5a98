/*
 * Builds a grid mesh whose vertex positions come from this object's children, and keeps the mesh
 * following those children. OnEnable caches the MeshFilter and calls GenerateMeshFromChildren.
 * That method fills vertices, UVs, tangents, normals and triangle indices only when the child
 * count equals (widthSegments + 1) * (heightSegments + 1). Update then copies every child's
 * position into the mesh each frame, in edit mode as well because of ExecuteAlways. GenerateMesh
 * lays out a flat grid of width by height and creates, reuses or destroys children so there is one
 * per vertex.
 */
using UnityEngine;

[ExecuteAlways, RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class PlaneCreator : MonoBehaviour
{
    [SerializeField]
    public int widthSegments = 5, heightSegments = 5;
    [SerializeField]
    public float width = 1f, height = 1f;
    
    /// <summary>
    /// Holds the mesh built by either generator and rewritten by Update; each generation replaces
    /// it with a new Mesh.
    /// </summary>
    private Mesh mesh;
    private MeshFilter meshFilter;

    private void OnEnable()
    {
        meshFilter = GetComponent<MeshFilter>();
        GenerateMeshFromChildren();
    }

    /// <summary>
    /// Child i becomes vertex i, so the children must stay in the row order the generator used. For
    /// direct children, InverseTransformPoint of the world position gives the same value as
    /// localPosition. Only positions are replaced here; UVs, normals and triangles from the last
    /// generation are kept.
    /// </summary>
    private void Update()
    {
        Vector3[] vertices = new Vector3[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            vertices[i] = transform.InverseTransformPoint(transform.GetChild(i).position);
        }
        mesh.vertices = vertices;
        meshFilter.sharedMesh = mesh;
    }

    [NaughtyAttributes.Button]
    private void GenerateMeshFromChildren()
    {
        mesh = new Mesh();

        // For 5 by 5 segments this is 6 * 6 = 36 vertices, so exactly 36 children are needed.
        int vertexCount = (widthSegments + 1) * (heightSegments + 1);

        Debug.Log(vertexCount + "vs" + transform.childCount);
        // On a mismatch, the new empty Mesh stays in the field but is not assigned to the filter,
        // and nothing else is built.
        if (transform.childCount != vertexCount)
        {
            return;
        }

        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        Vector4[] tangents = new Vector4[vertexCount];
        Vector3[] normals = new Vector3[vertexCount];

        // Each cell needs two triangles of three indices, so 5 * 5 segments give 150 indices.
        int[] triangles = new int[widthSegments * heightSegments * 6];

        int index = 0;

        // Get positions from children
        for (int y = 0; y <= heightSegments; y++)
        {
            for (int x = 0; x <= widthSegments; x++)
            {
                // Vertices run row by row, so the child index is y * (widthSegments + 1) + x. UVs
                // span 0 to 1, so x = 2 of 5 gives u = 0.4. The segment counts are divisors here
                // and must be at least 1.
                vertices[index] = transform.GetChild(index).localPosition;
                uv[index] = new Vector2((float)x / widthSegments, (float)y / heightSegments);
                // The tangent points along +X with w = -1 as the bitangent sign, and every normal
                // points up, whatever the children's positions are.
                tangents[index] = new Vector4(1f, 0f, 0f, -1f);
                normals[index] = Vector3.up;
                index++;
            }
        }

        // Generate triangles
        index = 0;
        for (int y = 0; y < heightSegments; y++)
        {
            for (int x = 0; x < widthSegments; x++)
            {
                // A cell joins the same column in row y and row y + 1. With 5 segments, cell (x 2,
                // y 1) uses vertices 8, 9, 14 and 15.
                int topLeft = y * (widthSegments + 1) + x;
                int topRight = topLeft + 1;
                int bottomLeft = (y + 1) * (widthSegments + 1) + x;
                int bottomRight = bottomLeft + 1;

                triangles[index++] = topLeft;
                triangles[index++] = bottomLeft;
                triangles[index++] = topRight;
                triangles[index++] = topRight;
                triangles[index++] = bottomLeft;
                triangles[index++] = bottomRight;
            }
        }

        // Assign mesh properties
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.tangents = tangents;
        mesh.normals = normals;
        mesh.triangles = triangles;
        meshFilter.sharedMesh = mesh;
    }

    /// <summary>
    /// Builds a flat grid in the local XZ plane centred on the origin, then moves the children onto
    /// its vertices. With width 1 and 5 segments, x runs -0.5, -0.3 and so on up to 0.5.
    /// </summary>
    private void GenerateMesh()
    {
        mesh = new Mesh();

        int vertexCount = (widthSegments + 1) * (heightSegments + 1);

        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        Vector4[] tangents = new Vector4[vertexCount];
        Vector3[] normals = new Vector3[vertexCount];

        int[] triangles = new int[widthSegments * heightSegments * 6];

        float deltaWidth = width / widthSegments;
        float deltaHeight = height / heightSegments;

        int index = 0;

        for (int y = 0; y <= heightSegments; y++)
        {
            for (int x = 0; x <= widthSegments; x++)
            {
                float posX = x * deltaWidth - width / 2;
                float posZ = y * deltaHeight - height / 2;

                vertices[index] = new Vector3(posX, 0, posZ);
                uv[index] = new Vector2((float)x / widthSegments, (float)y / heightSegments);
                tangents[index] = new Vector4(1f, 0f, 0f, -1f);
                normals[index] = Vector3.up;
                index++;
            }
        }

        index = 0;
        for (int y = 0; y < heightSegments; y++)
        {
            for (int x = 0; x < widthSegments; x++)
            {
                int topLeft = y * (widthSegments + 1) + x;
                int topRight = topLeft + 1;
                int bottomLeft = (y + 1) * (widthSegments + 1) + x;
                int bottomRight = bottomLeft + 1;

                triangles[index++] = topLeft;
                triangles[index++] = bottomLeft;
                triangles[index++] = topRight;
                triangles[index++] = topRight;
                triangles[index++] = bottomLeft;
                triangles[index++] = bottomRight;
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.tangents = tangents;
        mesh.normals = normals;
        mesh.triangles = triangles;
        // i is declared outside the loop so that the cleanup loop starts at vertexCount. Missing
        // children are created, and existing ones are renamed and moved to the world point of
        // their vertex.
        var i = 0;
        for (; i < vertexCount; i++)
        {
            GameObject g;
            if (i >= transform.childCount)
            {
                g = new GameObject();
                g.transform.parent = transform;
            } else
            {
                g = transform.GetChild(i).gameObject;
            }
            g.name = "Vertex " + i;
            g.transform.position = transform.TransformPoint(vertices[i]);
        }
        // Children past vertexCount are destroyed. Destroy is deferred until the end of the frame,
        // so the GetChild(j) indices stay stable while this loop runs.
        for (int j = i; j < transform.childCount; j++)
        {
            Destroy(transform.GetChild(j).gameObject);
        }
        meshFilter.sharedMesh = mesh;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (Transform t in transform)
        {
            Gizmos.DrawSphere(t.position, 0.05f);
        }
    }
}
