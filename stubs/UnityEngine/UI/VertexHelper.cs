// Stands in for UnityEngine.UI.VertexHelper and UIVertex: the vertices and triangles a Graphic builds, kept in lists.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;
    }

    /// <summary>
    /// Unlike Unity's VertexHelper, this one has no FillMesh or other way to read its lists back.
    /// </summary>
    public class VertexHelper : System.IDisposable
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount { get { return vertices.Count; } }

        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            vertices.Add(new UIVertex { position = position, normal = Vector3.back, color = color, uv0 = uv0 });
        }
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void Dispose() { Clear(); }
    }
}
