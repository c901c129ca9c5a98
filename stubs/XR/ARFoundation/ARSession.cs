// Stands in for AR Foundation's session, camera and mesh components (ARSession, ARSessionState, ARCameraManager, ARCameraBackground, ARMeshManager): plain; a session tracks while enabled; no camera image, no meshes.
using System.Collections.Generic;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    /// <summary>
    /// The static session state only becomes SessionTracking on enable, Ready on disable and None
    /// on EngineLoop reset, skipping availability and install states; the camera subsystem runs
    /// only while its manager is enabled.
    /// </summary>
    public enum ARSessionState { None, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public class ARSession : MonoBehaviour
    {
        static ARSession() { EngineLoop.EngineReset += () => state = ARSessionState.None; }
        public static ARSessionState state { get; private set; }
        void OnEnable() { state = ARSessionState.SessionTracking; }
        void OnDisable() { state = ARSessionState.Ready; }
    }

    public class ARCameraManager : MonoBehaviour
    {
        readonly XRCameraSubsystem ownSubsystem = new XRCameraSubsystem();
        public XRCameraSubsystem subsystem { get { return ownSubsystem; } }
        void OnEnable() { ownSubsystem.running = true; }
        void OnDisable() { ownSubsystem.running = false; }
    }

    public class ARCameraBackground : MonoBehaviour
    {
        [SerializeField] Material m_Material;
        public Material material { get { return m_Material; } }
    }

    public class ARMeshManager : MonoBehaviour
    {
        [SerializeField] MeshFilter m_MeshPrefab;
        [SerializeField] bool m_Normals = true;
        [SerializeField] float m_Density = 0.5f;
        readonly List<MeshFilter> meshList = new List<MeshFilter>();

        public MeshFilter meshPrefab { get { return m_MeshPrefab; } set { m_MeshPrefab = value; } }
        public bool normals { get { return m_Normals; } set { m_Normals = value; } }
        public float density { get { return m_Density; } set { m_Density = value; } }
        public IList<MeshFilter> meshes { get { return meshList; } }
    }
}
