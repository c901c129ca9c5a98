// Stands in for UnityEngine.InputSystem.XR.TrackedPoseDriver: holds its position and rotation actions; it moves its transform only when they are performed (by a host or test).
namespace UnityEngine.InputSystem.XR
{
    public class TrackedPoseDriver : MonoBehaviour
    {
        [SerializeField] InputAction m_PositionAction = new InputAction("Position");
        [SerializeField] InputAction m_RotationAction = new InputAction("Rotation");
        bool positionSet, rotationSet;

        public InputAction positionAction { get { return m_PositionAction; } }
        public InputAction rotationAction { get { return m_RotationAction; } }

        void OnEnable()
        {
            m_PositionAction.performed += OnPosition;
            m_RotationAction.performed += OnRotation;
            m_PositionAction.Enable(); m_RotationAction.Enable();
        }
        void OnDisable()
        {
            m_PositionAction.performed -= OnPosition;
            m_RotationAction.performed -= OnRotation;
        }
        void OnPosition(InputAction.CallbackContext ctx) { transform.localPosition = ctx.ReadValue<Vector3>(); }
        void OnRotation(InputAction.CallbackContext ctx) { transform.localRotation = ctx.ReadValue<Quaternion>(); }
    }
}
