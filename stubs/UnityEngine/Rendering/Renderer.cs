// Stands in for UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer: they keep their materials, settings and blend shape weights; `material` hands out an instance copy as the engine does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 4, CustomProvided = 8 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] int m_SortingOrder;
        [SerializeField] int m_SortingLayerID;
        [SerializeField] uint m_RenderingLayerMask = 1;
        [SerializeField] LightProbeUsage m_LightProbeUsage = LightProbeUsage.BlendProbes;
        [SerializeField] ReflectionProbeUsage m_ReflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        [SerializeField] bool m_DynamicOccludee = true;
        readonly HashSet<Material> owned = new HashSet<Material>();
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Always false here; in Unity this is true while any camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return false; } }
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public uint renderingLayerMask { get { return m_RenderingLayerMask; } set { m_RenderingLayerMask = value; } }
        public LightProbeUsage lightProbeUsage { get { return m_LightProbeUsage; } set { m_LightProbeUsage = value; } }
        public ReflectionProbeUsage reflectionProbeUsage { get { return m_ReflectionProbeUsage; } set { m_ReflectionProbeUsage = value; } }
        public bool allowOcclusionWhenDynamic { get { return m_DynamicOccludee; } set { m_DynamicOccludee = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (value != null) owned.Add(value); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; foreach (var m in m_Materials) if (m != null) owned.Add(m); }
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        Material Instance(int i)
        {
            Material m = m_Materials[i];
            if (m == null || owned.Contains(m)) return m;
            m = m.InstanceCopy();
            owned.Add(m);
            return m_Materials[i] = m;
        }

        // A block for the whole renderer (-1) or for one material.
        public void SetPropertyBlock(MaterialPropertyBlock properties) { SetPropertyBlock(properties, -1); }
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) { blocks.Remove(materialIndex); return; }
            var copy = new MaterialPropertyBlock();
            foreach (var p in properties.values) copy.values[p.Key] = p.Value;
            blocks[materialIndex] = copy;
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { GetPropertyBlock(dest, -1); }
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.Clear();
            if (blocks.TryGetValue(materialIndex, out var b)) foreach (var p in b.values) dest.values[p.Key] = p.Value;
        }

        public virtual Bounds localBounds { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds
        {
            get { var mesh = GetComponent<MeshFilter>()?.sharedMesh; return mesh != null ? mesh.bounds : base.localBounds; }
            set { base.localBounds = value; }
        }
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? Collider.WorldBox(transform, mesh.bounds.center, mesh.bounds.size) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] Transform m_RootBone;
        [SerializeField] bool m_UpdateWhenOffscreen;
        [SerializeField] SkinQuality m_Quality;
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        Bounds? localBoundsRaw;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
        public bool updateWhenOffscreen { get { return m_UpdateWhenOffscreen; } set { m_UpdateWhenOffscreen = value; } }
        public SkinQuality quality { get { return m_Quality; } set { m_Quality = value; } }

        public float GetBlendShapeWeight(int index) { return weights.TryGetValue(index, out float w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }

        public override Bounds localBounds
        {
            get { return localBoundsRaw ?? (m_Mesh != null ? m_Mesh.bounds : default(Bounds)); }
            set { localBoundsRaw = value; }
        }
        /// <summary>
        /// These bounds never follow the bones' pose, even with updateWhenOffscreen on; in Unity
        /// that setting makes the bounds be recomputed from the skinned vertices.
        /// </summary>
        public override Bounds bounds
        {
            get { Transform t = m_RootBone != null ? m_RootBone : transform; Bounds b = localBounds; return Collider.WorldBox(t, b.center, b.size); }
        }
    }
}
