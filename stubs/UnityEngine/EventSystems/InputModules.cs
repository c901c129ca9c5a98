// Stands in for UnityEngine.EventSystems BaseInputModule, BaseRaycaster and PhysicsRaycaster:
// no device drives a pointer here, and physics hits nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
        public abstract void Process();

        protected override void OnEnable() { base.OnEnable(); if (eventSystem != null) eventSystem.UpdateModules(); }
        protected override void OnDisable() { if (eventSystem != null) eventSystem.UpdateModules(); base.OnDisable(); }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] protected LayerMask m_EventMask = -1;

        public override Camera eventCamera { get { return GetComponent<Camera>(); } }
        public LayerMask eventMask { get { return m_EventMask; } set { m_EventMask = value; } }

        // The stand-in physics hits nothing, so there is nothing to add.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
