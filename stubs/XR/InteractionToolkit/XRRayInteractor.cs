// Stands in for XR Interaction Toolkit's XRRayInteractor: keeps its settings; its ray hits nothing unless a host or test sets a hit (SetCurrentHit, SetCurrentUIHit).
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public class XRRayInteractor : XRBaseInputInteractor, IUIInteractor
    {
        [SerializeField] Transform m_RayOriginTransform;
        [SerializeField] float m_MaxRaycastDistance = 30f;
        [SerializeField] bool m_EnableUIInteraction = true;
        [SerializeField] bool m_BlockUIOnInteractableSelection = true;
        [SerializeField] bool m_HoverToSelect;
        [SerializeField] XRInputButtonReader m_UIPressInput = new XRInputButtonReader("UI Press");
        [SerializeField] XRInputValueReader<Vector2> m_UIScrollInput = new XRInputValueReader<Vector2>("UI Scroll");

        bool hasHit, hasUIHit;
        RaycastHit hit;
        RaycastResult uiHit;
        Vector3 hitPosition, hitNormal;
        bool hitValid;

        public Transform rayOriginTransform { get { return m_RayOriginTransform; } set { m_RayOriginTransform = value; } }
        public float maxRaycastDistance { get { return m_MaxRaycastDistance; } set { m_MaxRaycastDistance = value; } }
        public bool enableUIInteraction { get { return m_EnableUIInteraction; } set { m_EnableUIInteraction = value; } }
        public bool blockUIOnInteractableSelection { get { return m_BlockUIOnInteractableSelection; } set { m_BlockUIOnInteractableSelection = value; } }
        public bool hoverToSelect { get { return m_HoverToSelect; } set { m_HoverToSelect = value; } }
        public XRInputButtonReader uiPressInput { get { return m_UIPressInput; } set { m_UIPressInput = value; } }
        public XRInputValueReader<Vector2> uiScrollInput { get { return m_UIScrollInput; } set { m_UIScrollInput = value; } }

        public bool TryGetCurrent3DRaycastHit(out RaycastHit raycastHit) { raycastHit = hit; return hasHit; }
        public bool TryGetCurrentUIRaycastResult(out RaycastResult raycastResult) { raycastResult = uiHit; return hasUIHit; }
        public bool TryGetCurrentUIRaycastResult(out RaycastResult raycastResult, out int raycastEndpointIndex) { raycastResult = uiHit; raycastEndpointIndex = hasUIHit ? 1 : 0; return hasUIHit; }
        /// <summary>
        /// The toolkit takes the closer of the 3D and UI hits; this gives whichever was set last,
        /// with positionInLine always 1 for a hit.
        /// </summary>
        public bool TryGetHitInfo(out Vector3 position, out Vector3 normal, out int positionInLine, out bool isValidTarget)
        {
            position = hitPosition; normal = hitNormal; positionInLine = hasHit || hasUIHit ? 1 : 0; isValidTarget = hitValid;
            return hasHit || hasUIHit;
        }

        // The straight ray from its origin: two points.
        public bool GetLinePoints(ref Vector3[] linePoints, out int numPoints)
        {
            Transform origin = m_RayOriginTransform != null ? m_RayOriginTransform : transform;
            if (linePoints == null || linePoints.Length < 2) linePoints = new Vector3[2];
            linePoints[0] = origin.position;
            // The toolkit can bend the ray into a projectile or Bezier curve of many points;
            // having no line type, this always gives one straight segment, ending at a set hit.
            linePoints[1] = hasHit || hasUIHit ? hitPosition : origin.position + origin.forward * m_MaxRaycastDistance;
            numPoints = 2;
            return true;
        }

        // Stand-in: what the ray hits from now on (a 3D hit and/or a UI hit at this point).
        public void SetCurrentHit(RaycastHit raycastHit, Vector3 position, Vector3 normal, bool isValidTarget = true)
        {
            hit = raycastHit; hasHit = true; hitPosition = position; hitNormal = normal; hitValid = isValidTarget;
        }
        public void SetCurrentUIHit(RaycastResult raycastResult, Vector3 position, Vector3 normal)
        {
            uiHit = raycastResult; hasUIHit = true; hitPosition = position; hitNormal = normal; hitValid = true;
        }
        public void ClearHits() { hasHit = hasUIHit = hitValid = false; hit = default(RaycastHit); uiHit = default(RaycastResult); }
    }
}
