// Stands in for UnityEngine.EventSystems.EventSystem: the current event system and the selected object (select/deselect events sent for real).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem()
        {
            EngineLoop.EngineReset += () => { systems.Clear(); current = null; };
        }

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        /// <summary>
        /// A plain stored value in this stub; in Unity, setting current moves that system to the
        /// front of its list.
        /// </summary>
        public static EventSystem current { get; set; }

        public int pixelDragThreshold = 10;

        List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        BaseInputModule m_CurrentInputModule;

        public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        // Whether the current input module has its pointer over an object (no device moves one here).
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(PointerEventData.kMouseLeftId); }
        public bool IsPointerOverGameObject(int pointerId)
        {
            var module = currentInputModule;
            return module != null && module.IsPointerOverGameObject(pointerId);
        }

        // Asks every active raycaster; the results come sorted nearest first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in FindObjectsOfType<BaseRaycaster>())
                if (raycaster.IsActive()) raycaster.Raycast(eventData, raycastResults);
            // Sorted by distance alone, unlike Unity, which ranks by sort order, render order,
            // sorting layer and depth before distance.
            raycastResults.Sort((a, b) => a.distance.CompareTo(b.distance));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            if (current == this) current = systems.Count > 0 ? systems[0] : null;
            base.OnDisable();
        }

        // The input modules on this object that are active.
        public void UpdateModules()
        {
            m_SystemInputModules = new List<BaseInputModule>(GetComponents<BaseInputModule>());
            m_SystemInputModules.RemoveAll(m => !m.IsActive());
        }

        // The first active module becomes the current one and processes (no device feeds it here).
        protected virtual void Update()
        {
            if (current != this) return;
            // Unlike Unity, modules are not ticked, and there is no ShouldActivateModule check or
            // activate/deactivate switch; the first active module simply becomes current.
            m_CurrentInputModule = m_SystemInputModules.Find(m => m != null && m.IsActive());
            if (m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }
    }
}
