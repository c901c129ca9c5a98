// Stands in for UnityEngine.InputSystem.UI's input module and tracked-device raycaster: plain components; no pointer is driven.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public override void Process() { }
    }

    public class TrackedDeviceRaycaster : MonoBehaviour
    {
    }
}
