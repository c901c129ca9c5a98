// Stands in for XR Interaction Toolkit's UI support (XRUIInputModule, TrackedDeviceGraphicRaycaster, TrackedDeviceEventData, IUIInteractor): plain; no tracked device drives the UI.
using UnityEngine.EventSystems;

namespace UnityEngine.XR.Interaction.Toolkit.UI
{
    public interface IUIInteractor { }

    public class XRUIInputModule : BaseInputModule
    {
        public event System.Action<GameObject, PointerEventData> initializePotentialDrag;
        public override void Process() { }
    }

    public class TrackedDeviceGraphicRaycaster : MonoBehaviour
    {
    }

    public class TrackedDeviceEventData : PointerEventData
    {
        public TrackedDeviceEventData(EventSystem eventSystem) : base(eventSystem) { }
        public IUIInteractor interactor { get; set; }
    }
}
