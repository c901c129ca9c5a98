// Stands in for UnityEngine.Collider and its shapes (Box, Sphere, Capsule, Mesh) and PhysicsMaterial: they keep their settings; bounds and closest points are worked out from the shape.
namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
        public float staticFriction { get; set; } = 0.6f;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicsMaterial m_Material;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public LayerMask includeLayers { get; set; }
        public LayerMask excludeLayers { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(true); } }
        public PhysicsMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; } }
        /// <summary>
        /// Once a material is set, it returns that shared material itself, so edits reach every
        /// collider that uses it, unlike Unity, which first gives this collider its own copy.
        /// </summary>
        public PhysicsMaterial material { get { return m_Material ?? (m_Material = new PhysicsMaterial("Default (Instance)")); } set { m_Material = value; } }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // The world-space box around a local box of the given center and size.
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            var b = new Bounds(m.MultiplyPoint3x4(center - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return b;
        }

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
        /// <summary>
        /// Always misses and leaves hitInfo at its default, whereas Unity casts the ray against
        /// this collider.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default(RaycastHit); return false; }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        public override Bounds bounds { get { return WorldBox(transform, m_Center, m_Size); } }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - m_Center;
            Vector3 e = m_Size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, -e.x, e.x), Mathf.Clamp(local.y, -e.y, e.y), Mathf.Clamp(local.z, -e.z, e.z));
            return transform.TransformPoint(local + m_Center);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(m_Center), new Vector3(r, r, r) * 2f); } }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 d = position - c;
            float r = WorldRadius;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }

    /// <summary>
    /// With no ClosestPoint override, closest points fall to the base clamp into the world box, so
    /// near the rounded ends they lie on box corners rather than on the capsule surface Unity
    /// gives.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }
        public override Bounds bounds
        {
            get
            {
                float d = 2f * m_Radius, h = Mathf.Max(m_Height, d);
                return WorldBox(transform, m_Center, m_Direction == 0 ? new Vector3(h, d, d) : m_Direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d));
            }
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] bool m_Convex;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }
        public override Bounds bounds { get { return m_Mesh != null ? WorldBox(transform, m_Mesh.bounds.center, m_Mesh.bounds.size) : base.bounds; } }
    }
}
