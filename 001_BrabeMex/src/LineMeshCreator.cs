/*
 * Builds one mesh at Start from pathPoints as rings of two vertices. Each ring is a path point
 * shifted down and up by capsuleRadius, then rotated about the world Y axis by an angle that
 * climbs from 0 to 360 degrees along the strip. Vertex colours fade from startColor to endColor,
 * and the mesh sits on a new child object. The path helpers interpolate along the points, and the
 * gizmos mark each point.
 */
using UnityEngine;

public class LineMeshCreator : MonoBehaviour
{
    public Vector3[] pathPoints;
    public Material capsuleMaterial;

    public float capsuleRadius = 0.5f;
    public Color startColor;
    public Color endColor;
    public float colorTransitionDuration = 3f;
    public int segments = 10;

    private Mesh capsuleMesh;
    private MeshRenderer capsuleRenderer;

    void Start()
    {
        CreateCapsulePath();
    }

    void CreateCapsulePath()
    {
        // With fewer than two points the method only logs an error; no object or mesh is created.
        if (pathPoints.Length < 2)
        {
            Debug.LogError("Path must have at least two points to create a capsule path.");
            return;
        }

        GameObject capsulePathObject = new GameObject("CapsulePath");
        capsuleRenderer = capsulePathObject.AddComponent<MeshRenderer>();
        MeshFilter meshFilter = capsulePathObject.AddComponent<MeshFilter>();

        capsuleMesh = new Mesh();
        capsuleRenderer.material = capsuleMaterial;
        meshFilter.mesh = capsuleMesh;

        // There are ten steps per path point. With 3 points this gives 30 steps, 31 rings, 62
        // vertices and colours, and 180 triangle indices.
        int verticesCount = pathPoints.Length * 10;
        int verticesCountPerSide = (verticesCount + 1) * 2;
        int trianglesCount = verticesCount * 6; // Two triangles per segment

        Vector3[] vertices = new Vector3[verticesCountPerSide];
        int[] triangles = new int[trianglesCount];
        Color[] colors = new Color[verticesCountPerSide];

        for (int i = 0; i <= verticesCount; i++)
        {
            float angle = (i / (float)verticesCount) * 360f;
            Quaternion rotation = Quaternion.Euler(0, angle, 0);

            for (int j = 0; j < 2; j++)
            {
                // Calculate the angle for the capsule segment
                float offsetAngle = j == 0 ? -capsuleRadius : capsuleRadius;

                // Calculate vertex position based on the path points
                Vector3 vertexPosition = new Vector3(0f, offsetAngle, 0f);
                // Integer division gives each point ten consecutive rings. With 3 points the last
                // ring, i = 30, would index 3, so Mathf.Min clamps it to the final point.
                vertexPosition += pathPoints[Mathf.Min(i / 10, pathPoints.Length - 1)];

                // Rotate the vertex position based on the angle
                vertexPosition = rotation * vertexPosition;

                vertices[i * 2 + j] = vertexPosition;

                // Calculate triangles for the segment
                int index = i * 6;
                // Only the j == 0 pass writes the quad joining ring i to ring i + 1. The final
                // ring has no successor, so each slot from i*6 to i*6+5 is written once.
                if (i < verticesCount && j == 0)
                {
                    triangles[index] = i * 2;
                    triangles[index + 1] = i * 2 + 1;
                    triangles[index + 2] = (i + 1) * 2;
                    triangles[index + 3] = (i + 1) * 2;
                    triangles[index + 4] = i * 2 + 1;
                    triangles[index + 5] = (i + 1) * 2 + 1;
                }

                // Calculate color based on the segment and component
                float t = i / (float)verticesCount;
                colors[i * 2 + j] = Color.Lerp(startColor, endColor, t);
            }
        }

        // Set mesh data
        capsuleMesh.vertices = vertices;
        capsuleMesh.triangles = triangles;
        capsuleMesh.colors = colors;

        // Attach capsule path to this GameObject
        capsulePathObject.transform.SetParent(transform);
    }

    private Vector3 GetPositionOnPath(float t)
    {
        // Expects t in [0, 1) so that segment + 1 stays inside the array. With 4 points and t =
        // 0.5, t*3 = 1.5 gives segment 1 and segmentT 0.5, the midpoint of points 1 and 2.
        int segment = Mathf.FloorToInt(t * (pathPoints.Length - 1));
        float segmentT = t * (pathPoints.Length - 1) - segment;

        return Vector3.Lerp(pathPoints[segment], pathPoints[segment + 1], segmentT);
    }

    private Vector3 GetTangentOnPath(float t)
    {
        int segment = Mathf.FloorToInt(t * (pathPoints.Length - 1));

        return (pathPoints[segment + 1] - pathPoints[segment]).normalized;
    }

    void OnDrawGizmosSelected()
    {
        int index = 0;
        foreach (var plat in pathPoints)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(pathPoints[index], 0.1f);
            index++;
        }
    }
}
