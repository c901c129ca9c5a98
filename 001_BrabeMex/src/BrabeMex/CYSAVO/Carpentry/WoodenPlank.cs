/*
 * Builds and shows a box-shaped plank from a WoodenPlankData asset. The asset's height, width and
 * length are in inches and are turned into meters by dividing by 39.3701. GenerateCube builds a
 * 24-vertex box with its own UVs for each face. It assigns that box unless the data asset already
 * holds a mesh or a regenerate is forced. SetPlankData swaps in data looked up by its dimensions
 * in LumberDatabase. The component also runs in edit mode, and its button methods rename the
 * object or rebuild the mesh from the inspector. ComparePlankMeshes is a static check of whether
 * two meshes' paired vertices all lie at nearly the same distance apart.
 */
using NaughtyAttributes;
using System.Linq;
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    [ExecuteAlways]
    public class WoodenPlank : MonoBehaviour
    {
        public WoodenPlankData data;
        WoodenPlankData lastData;

        [SerializeField] GameObject meshObject;
        [SerializeField] Mesh originalMesh;

        /// <summary>
        /// 39.3701 is the number of inches in one meter, so dividing an inch value by it gives
        /// meters.
        /// </summary>
        public Unit inch = new Unit("Inch", "In", 39.3701f);

        [OnValueChanged("ChangeUnit")]
        public UnitName unit;

        public Unit _unit;

        public Vector2 tile = new Vector2(1f, 1f);
        public MeshFilter meshFilter;

        public static float inchConversion = 39.3701f;

        [ExecuteAlways]
        private void Awake()
        {
            // The filter is switched to the data's mesh only when the filter already has a mesh
            // and data with a mesh is set. Otherwise the current mesh is left as it is.
            if (meshFilter.sharedMesh == null) { return; }
            if (data == null) { return; }
            if (data.plankMesh == null) { return; }
            meshFilter.sharedMesh = data.plankMesh;
        }

        void Init()
        {
            ChangeUnit();
            meshFilter.sharedMesh = data.plankMesh;
        }

        public enum UnitName
        {
            Inch,
        }

        void ChangeUnit()
        {
            // Inch is the only unit, so this just points _unit at the inch definition.
            if(unit == UnitName.Inch) { _unit = inch; }
        }

        [Button]
        public void Rename()
        {
            // With the default data of 1, 8 and 12 the name becomes "Plank: 1 x 8 x 12 Plank".
            name = $"Plank: {data.height} x {data.width} x {data.length} Plank";
        }

        /// <summary>
        /// Returns meters with length on x, height on y and width on z, the same axes that
        /// GenerateCube uses. The default 12 x 1 x 8 inch data gives about (0.305, 0.025, 0.203).
        /// </summary>
        public Vector3 GetDimensions()
        {
            _unit = new Unit("Inch", "In", 39.3701f);
            return new Vector3(data.length / _unit.meterConversion, data.height / _unit.meterConversion, data.width / _unit.meterConversion);
        }

        [Button]
        void RegenerateMesh()
        {
            // Passing true puts the generated mesh on the filter even when the data has its own
            // mesh.
            GenerateCube(true);
        }

        [Button]
        void GenerateCube(bool regenerateMesh = false)
        {
            if (data == null) { return; }
            Mesh mesh = new Mesh();

            _unit = new Unit("Inch", "In", 39.3701f);

            float length = data.length / _unit.meterConversion;
            float height = data.height / _unit.meterConversion;
            float width = data.width / _unit.meterConversion;

            Rename();

            // Each face has its own four vertices, so normals are not shared across edges and
            // every face gets its own UV rectangle. The box runs from the origin to (length,
            // height, width), which puts the pivot at a corner.
            Vector3[] vertices = new Vector3[]
            {
            // Front
            new Vector3(0f, 0f, 0f),
            new Vector3(length, 0f, 0f),
            new Vector3(length, height, 0f),
            new Vector3(0f, height, 0f),

            // Back
            new Vector3(length, 0f, width),
            new Vector3(0f, 0f, width),
            new Vector3(0f, height, width),
            new Vector3(length, height, width),

            // Top
            new Vector3(0f, height, 0f),
            new Vector3(length, height, 0f),
            new Vector3(length, height, width),
            new Vector3(0f, height, width),

            // Bottom
            new Vector3(length, 0f, 0f),
            new Vector3(0f, 0f, 0f),
            new Vector3(0f, 0f, width),
            new Vector3(length, 0f, width),

            // Right
            new Vector3(length, 0f, 0f),
            new Vector3(length, 0f, width),
            new Vector3(length, height, width),
            new Vector3(length, height, 0f),

            // Left
            new Vector3(0f, 0f, width),
            new Vector3(0f, 0f, 0f),
            new Vector3(0f,height, 0f),
            new Vector3(0f, height, width),
            };

            mesh.vertices = vertices;

            // Each face uses two triangles that index into its own four vertices. The winding
            // decides which side RecalculateNormals treats as outward.
            int[] triangles = new int[]
            {
            // Front
            0, 2, 1,
            0, 3, 2,

            // Back
            4, 6, 5,
            4, 7, 6,

            // Top
            8, 10, 9,
            8, 11, 10,

            // Bottom
            12, 14, 13,
            12, 15, 14,

            // Right
            16, 18, 17,
            16, 19, 18,

            // Left
            20, 22, 21,
            20, 23, 22,
            };

            mesh.triangles = triangles;

            mesh.RecalculateNormals();

            Vector2[] uv = new Vector2[vertices.Length];
            // Each group of four vertices gets the same rectangle, widened by tile on every side.
            // With tile (1,1) the UVs run from -1 to 2, which is three repeats across a face when
            // the texture wraps.
            for (int i = 0; i < uv.Length; i += 4)
            {
                uv[i + 0] = new Vector2(-tile.x, -tile.y);
                uv[i + 1] = new Vector2(-tile.x, 1f + tile.y);
                uv[i + 2] = new Vector2(1f + tile.x, 1f + tile.y);
                uv[i + 3] = new Vector2(1f + tile.x, -tile.y);
            }
            mesh.uv = uv;

            // The built mesh is used when there is no data mesh or a regenerate is asked for.
            if (data.plankMesh == null | regenerateMesh) { meshFilter.sharedMesh = mesh; return; }
            meshFilter.sharedMesh = data.plankMesh;
        }

        void OnDrawGizmosSelected()
        {
            // The gizmo matrix uses the object's transform so that the mesh outline is drawn where
            // the plank is.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.color = Color.red;
            if (meshFilter.sharedMesh != null)
                Gizmos.DrawMesh(meshFilter.sharedMesh);
        }

        public void SetPlankData(float height, float width, float length)
        {
            // The database key is a Vector3 ordered as height, width, length.
            WoodenPlankData wData = LumberDatabase.instance.database[new Vector3(height, width, length)];

            if (wData == null)
            {
                Debug.LogError($"No plank data {height}x{width}x{length}");
                return;
            }

            data = wData;
            Rename();
            meshFilter.sharedMesh = data.plankMesh;
        }

        public static bool ComparePlankMeshes(Mesh meshA, Mesh meshB, float tolerance = 0.001f)
        {
            int vertexCount;
            // Ensure both meshes have the same number of vertices
            if ((vertexCount = meshA.vertexCount) != meshB.vertexCount)
            {
                return false; // Meshes are not similar if vertex count is different.
            }
            // Vertices are matched after sorting by X, then Y, then Z.
            Vector3[] meshAvertsOrdered = meshA.vertices.OrderBy(v => v.x).ThenBy(v => v.y).ThenBy(v => v.z).ToArray();
            Vector3[] meshBVertsOrdered = meshB.vertices.OrderBy(v => v.x).ThenBy(v => v.y).ThenBy(v => v.z).ToArray();
            // Holds the distance between each pair of sorted vertices.
            float[] vertDisFromMesh = new float[vertexCount];

            for (int i = 0; i < vertexCount; i++)
            {
                Vector3 vert = meshAvertsOrdered[i] - meshBVertsOrdered[i];
                vertDisFromMesh[i] = vert.magnitude;
            }

            Debug.Log("A: " + vertDisFromMesh.Max().ToString() + ", B: " + vertDisFromMesh.Min().ToString() + ", Dif: " + (vertDisFromMesh.Max() - vertDisFromMesh.Min()).ToString());

            // Meshes pass when all paired distances lie within tolerance of each other. Two
            // identical meshes moved by one translation still match, because the sort order is
            // unchanged. For example, distances of 0.5 and 0.5005 differ by 0.0005, which is under
            // the 0.001 default.
            if (Mathf.Abs(vertDisFromMesh.Max() - vertDisFromMesh.Min()) > tolerance) { return false; }
            Debug.Log("Meshes are similar enough!");
            return true;
        }

        #region Classes
        /// <summary>
        /// Describes a length unit. meterConversion is how many of the unit make one meter and is
        /// used as a divisor.
        /// </summary>
        public class Unit
        {
            public string name;
            public string abrv;
            public float meterConversion;

            public Unit(string name, string abrv, float meterConversion)
            {
                this.name = name;
                this.abrv = abrv;
                this.meterConversion = meterConversion;
            }
        }
        #endregion
    }
}
