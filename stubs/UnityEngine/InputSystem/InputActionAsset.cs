// Stands in for UnityEngine.InputSystem.InputActionAsset, InputActionMap, and InputActionReference: named actions, found by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public class InputActionMap
    {
        [SerializeField] string m_Name = "";
        [SerializeField] List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap() { }
        public InputActionMap(string name) { m_Name = name ?? ""; }

        public string name { get { return m_Name; } }

        // Stand-in set-up: the asset ships no actions here.
        public InputAction AddAction(string name, string binding = null)
        {
            var a = new InputAction(name, binding);
            m_Actions.Add(a);
            return a;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are compared, ignoring case; Unity also accepts an action's ID here,
            // which this stub never matches.
            foreach (var a in m_Actions)
                if (string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return a;
            if (throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + m_Name + "'", nameof(actionNameOrId));
            return null;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps { get { return m_ActionMaps; } }

        // Stand-in set-up: the asset ships no maps here.
        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name);
            m_ActionMaps.Add(m);
            return m;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // As with actions, only names match here, ignoring case; Unity also finds a map by its
            // ID.
            foreach (var m in actionMaps)
                if (string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)) return m;
            if (throwIfNotFound) throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'", nameof(nameOrId));
            return null;
        }

        // "map/action" or an action name searched in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                var a = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
                if (a != null) return a;
            }
            else
                foreach (var m in actionMaps) { var a = m.FindAction(actionNameOrId); if (a != null) return a; }
            if (throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'", nameof(actionNameOrId));
            return null;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] InputAction m_Action;

        public InputAction action { get { return m_Action; } }
        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.m_Action = action;
            return r;
        }
        public static implicit operator InputAction(InputActionReference reference) { return reference != null ? reference.action : null; }
    }
}
