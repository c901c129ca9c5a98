// Stands in for UnityEngine.Mesh and MeshFilter: the mesh keeps its vertex data and sub-meshes and works out its bounds and normals for real; MeshFilter.mesh hands out an instance copy as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    [Serializable]
    public struct BoneWeight1 { }

    public sealed class Mesh : Object
    {
        Vector3[] verticesRaw = new Vector3[0];
        Vector3[] normalsRaw = new Vector3[0];
        Vector4[] tangentsRaw = new Vector4[0];
        Color[] colorsRaw = new Color[0];
        readonly Vector4[][] uvs = { new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0] };
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        readonly List<string> blendShapes = new List<string>();

        public Mesh() { }

        public Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount { get { return verticesRaw.Length; } }
        public Vector3[] vertices { get { return (Vector3[])verticesRaw.Clone(); } set { verticesRaw = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector3[] normals { get { return (Vector3[])normalsRaw.Clone(); } set { normalsRaw = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector4[] tangents { get { return (Vector4[])tangentsRaw.Clone(); } set { tangentsRaw = value != null ? (Vector4[])value.Clone() : new Vector4[0]; } }
        public Color[] colors { get { return (Color[])colorsRaw.Clone(); } set { colorsRaw = value != null ? (Color[])value.Clone() : new Color[0]; } }
        public Vector2[] uv { get { return GetUV(0); } set { SetUV(0, value); } }
        public Vector2[] uv2 { get { return GetUV(1); } set { SetUV(1, value); } }
        public Vector2[] uv3 { get { return GetUV(2); } set { SetUV(2, value); } }
        public Vector2[] uv4 { get { return GetUV(3); } set { SetUV(3, value); } }
        Vector2[] GetUV(int channel) { return uvs[channel].Select(v => new Vector2(v.x, v.y)).ToArray(); }
        void SetUV(int channel, Vector2[] value) { uvs[channel] = value != null ? value.Select(v => new Vector4(v.x, v.y, 0f, 0f)).ToArray() : new Vector4[0]; }
        public Color32[] colors32 { get { return colorsRaw.Select(c => (Color32)c).ToArray(); } set { colorsRaw = value != null ? value.Select(c => (Color)c).ToArray() : new Color[0]; } }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }
        public int[] triangles
        {
            get { return subMeshes.SelectMany(s => s).ToArray(); }
            set { subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] }; RecalculateBounds(); }
        }
        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            // Raises subMeshCount to fit the index; in Unity an index past subMeshCount is
            // rejected with an error.
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) { SetTriangles(triangles.ToArray(), submesh, calculateBounds); }
        /// <summary>
        /// The topology is dropped and the indices are kept as triangles, so RecalculateNormals
        /// reads lines or points in threes; Unity keeps each sub-mesh's topology.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true) { SetTriangles(indices, submesh, calculateBounds); }
        public void SetVertices(List<Vector3> inVertices) { verticesRaw = inVertices.ToArray(); }
        public void SetVertices(Vector3[] inVertices) { verticesRaw = (Vector3[])inVertices.Clone(); }
        public void SetNormals(List<Vector3> inNormals) { normalsRaw = inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { colorsRaw = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { SetUV(channel, uvs.ToArray()); }
        public void SetUVs(int channel, List<Vector4> uvs) { this.uvs[channel] = uvs.ToArray(); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(GetUV(channel)); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); uvs.AddRange(this.uvs[channel]); }
        public void SetTangents(List<Vector4> inTangents) { tangentsRaw = inTangents.ToArray(); }

        public int blendShapeCount { get { return blendShapes.Count; } }
        public string GetBlendShapeName(int shapeIndex) { return blendShapes[shapeIndex]; }
        public int GetBlendShapeIndex(string blendShapeName) { return blendShapes.IndexOf(blendShapeName); }

        public void Clear()
        {
            verticesRaw = new Vector3[0]; normalsRaw = new Vector3[0]; tangentsRaw = new Vector4[0]; colorsRaw = new Color[0];
            for (int i = 0; i < uvs.Length; i++) uvs[i] = new Vector4[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = default(Bounds);
        }
        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing, so vertex and index order stay as they were set; in Unity this reorders
        /// them for the GPU.
        /// </summary>
        public void Optimize() { }
        /// <summary>
        /// Does nothing, so the data stays readable even when markNoLongerReadable is true; in
        /// Unity that frees the CPU copy.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        public void RecalculateBounds()
        {
            if (verticesRaw.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(verticesRaw[0], Vector3.zero);
            foreach (var v in verticesRaw) b.Encapsulate(v);
            bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verticesRaw.Length];
            foreach (var tris in subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 face = Vector3.Cross(verticesRaw[b] - verticesRaw[a], verticesRaw[c] - verticesRaw[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normalsRaw = n;
        }

        /// <summary>
        /// Builds each tangent from its normal alone and ignores UVs, unlike Unity, which also uses
        /// the UV layout. The normal is crossed with up, or with forward when it is near vertical.
        /// For example, a normal of (0,0,1) gives the tangent (-1,0,0,1).
        /// </summary>
        public void RecalculateTangents()
        {
            var t = new Vector4[verticesRaw.Length];
            for (int i = 0; i < t.Length; i++)
            {
                Vector3 normal = i < normalsRaw.Length ? normalsRaw[i] : Vector3.up;
                Vector3 tan = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.forward).normalized;
                t[i] = new Vector4(tan.x, tan.y, tan.z, 1f);
            }
            tangentsRaw = t;
        }

        internal void CopyFrom(Mesh m)
        {
            verticesRaw = m.vertices; normalsRaw = m.normals; tangentsRaw = m.tangents; colorsRaw = m.colors;
            for (int i = 0; i < uvs.Length; i++) uvs[i] = (Vector4[])m.uvs[i].Clone();
            subMeshes = m.subMeshes.Select(s => (int[])s.Clone()).ToList();
            blendShapes.Clear(); blendShapes.AddRange(m.blendShapes);
            bounds = m.bounds; indexFormat = m.indexFormat;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool ownsMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; ownsMesh = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); ownsMesh = true; }
                else if (!ownsMesh)
                {
                    var copy = new Mesh { name = m_Mesh.name + " Instance" };
                    copy.CopyFrom(m_Mesh);
                    m_Mesh = copy; ownsMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; ownsMesh = true; }
        }
    }
}
