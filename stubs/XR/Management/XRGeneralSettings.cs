// Stands in for XR Plug-in Management (UnityEngine.XR.Management: XRGeneralSettings, XRManagerSettings, XRLoader): the settings exist; no loader is active unless a host sets one.
using UnityEngine;

namespace UnityEngine.XR.Management
{
    public class XRGeneralSettings : ScriptableObject
    {
        static XRGeneralSettings instance;
        static XRGeneralSettings() { EngineLoop.EngineReset += () => instance = null; }

        [SerializeField] XRManagerSettings m_LoaderManagerInstance;

        public static XRGeneralSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CreateInstance<XRGeneralSettings>();
                    instance.m_LoaderManagerInstance = CreateInstance<XRManagerSettings>();
                }
                return instance;
            }
        }

        public XRManagerSettings Manager { get { return m_LoaderManagerInstance; } set { m_LoaderManagerInstance = value; } }
    }

    public class XRManagerSettings : ScriptableObject
    {
        // Stand-in: the loader a host has made active (none: XR is not running), and whether initialisation finished.
        public XRLoader activeLoader { get; set; }
        public bool isInitializationComplete { get; set; }
    }

    public abstract class XRLoader : ScriptableObject
    {
        // The subsystems of the type that the platform provides (SubsystemManager.Add).
        public virtual T GetLoadedSubsystem<T>() where T : class, ISubsystem { return SubsystemManager.First<T>(); }
    }
}
