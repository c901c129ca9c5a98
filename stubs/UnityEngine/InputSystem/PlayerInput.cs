// Stands in for UnityEngine.InputSystem.PlayerInput: holds its action asset, current map and control scheme.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Setting actions clears the chosen map, so the next read picks the default map by name, or
    /// else the asset's first map.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultControlScheme;
        [SerializeField] string m_DefaultActionMap;
        InputActionMap current;

        public InputActionAsset actions { get { return m_Actions; } set { m_Actions = value; current = null; } }
        public string defaultControlScheme { get { return m_DefaultControlScheme; } set { m_DefaultControlScheme = value; } }
        public InputActionMap currentActionMap
        {
            get
            {
                if (current == null && m_Actions != null)
                    current = !string.IsNullOrEmpty(m_DefaultActionMap) ? m_Actions.FindActionMap(m_DefaultActionMap) : (m_Actions.actionMaps.Count > 0 ? m_Actions.actionMaps[0] : null);
                return current;
            }
            set { current = value; }
        }

        // No device is paired here; the scheme is accepted.
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices) { return true; }

        void OnEnable() { currentActionMap?.Enable(); }
        void OnDisable() { currentActionMap?.Disable(); }
    }
}
