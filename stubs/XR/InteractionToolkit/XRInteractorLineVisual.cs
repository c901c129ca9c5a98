// Stands in for XR Interaction Toolkit's XRInteractorLineVisual: keeps its settings; draws nothing.
namespace UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals
{
    /// <summary>
    /// The toolkit's class requires a LineRenderer, which Unity then adds with it; this one
    /// requires none, so none is added.
    /// </summary>
    public class XRInteractorLineVisual : MonoBehaviour
    {
        [SerializeField] GameObject m_Reticle;
        [SerializeField] GameObject m_BlockedReticle;
        [SerializeField] bool m_OverrideInteractorLineOrigin;
        [SerializeField] Transform m_LineOriginTransform;
        [SerializeField] float m_LineLength = 10f;
        [SerializeField] bool m_TreatSelectionAsValidState;

        public GameObject reticle { get { return m_Reticle; } set { m_Reticle = value; } }
        public GameObject blockedReticle { get { return m_BlockedReticle; } set { m_BlockedReticle = value; } }
        public bool overrideInteractorLineOrigin { get { return m_OverrideInteractorLineOrigin; } set { m_OverrideInteractorLineOrigin = value; } }
        public Transform lineOriginTransform { get { return m_LineOriginTransform; } set { m_LineOriginTransform = value; } }
        public float lineLength { get { return m_LineLength; } set { m_LineLength = value; } }
        public bool treatSelectionAsValidState { get { return m_TreatSelectionAsValidState; } set { m_TreatSelectionAsValidState = value; } }
    }
}
