// Stands in for UnityEngine.Camera: keeps its settings and works out screen, viewport and world points with real pinhole math from its transform and the Screen size; Render draws nothing.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackGroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] float m_Depth;
        [SerializeField] StereoTargetEyeMask m_TargetEye = StereoTargetEyeMask.Both;
        [SerializeField] bool m_AllowHDR = true;
        [SerializeField] bool m_AllowMSAA = true;
        [SerializeField] bool m_OcclusionCulling = true;

        public static Camera main
        {
            get
            {
                return EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        /// <summary>
        /// The rect is always scaled by the Screen size, even when targetTexture is set, whereas
        /// Unity sizes a camera that renders to a texture by that texture.
        /// </summary>
        Rect pixelRect { get { Rect r = m_NormalizedViewPortRect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }
        float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public int eventMask { get; set; } = -1;
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackGroundColor; } set { m_BackGroundColor = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public StereoTargetEyeMask stereoTargetEye { get { return m_TargetEye; } set { m_TargetEye = value; } }
        public bool allowHDR { get { return m_AllowHDR; } set { m_AllowHDR = value; } }
        public bool allowMSAA { get { return m_AllowMSAA; } set { m_AllowMSAA = value; } }
        public bool useOcclusionCulling { get { return m_OcclusionCulling; } set { m_OcclusionCulling = value; } }

        public void Render() { }
        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView; m_NearClipPlane = other.m_NearClipPlane; m_FarClipPlane = other.m_FarClipPlane;
            m_Orthographic = other.m_Orthographic; m_OrthographicSize = other.m_OrthographicSize; m_NormalizedViewPortRect = other.m_NormalizedViewPortRect;
            m_CullingMask = other.m_CullingMask; m_ClearFlags = other.m_ClearFlags; m_BackGroundColor = other.m_BackGroundColor; m_Depth = other.m_Depth;
            m_TargetEye = other.m_TargetEye; m_AllowHDR = other.m_AllowHDR; m_AllowMSAA = other.m_AllowMSAA; m_OcclusionCulling = other.m_OcclusionCulling;
            eventMask = other.eventMask;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        // Half the view's height and width at one unit of depth (perspective) or in total (orthographic).
        Vector2 HalfExtent(float depth)
        {
            float h = m_Orthographic ? m_OrthographicSize : (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(h * aspect, h);
        }

        /// <summary>
        /// This conversion, ScreenToViewportPoint, ViewportPointToRay, pixelRect and aspect are
        /// private here, and the orthographic settings have no property, whereas Unity exposes them
        /// all and lets aspect be set.
        /// </summary>
        Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent(local.z);
            if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
        }
        Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }
        Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction = m_Orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

    }
}
