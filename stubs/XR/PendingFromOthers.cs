// NOT an XR stand-in: empty placeholders for types other helpers own (engine: RaycastHit, Material, MeshFilter; ui: EventSystems), only so that the XR stand-ins build on this branch. The lead deletes this file when merging theirs.
namespace UnityEngine
{
    public struct RaycastHit { }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { }
    public abstract class BaseInputModule : UIBehaviour { public abstract void Process(); }
    public struct RaycastResult { }
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData { public PointerEventData(EventSystem eventSystem) : base(eventSystem) { } }
}

namespace UnityEngine
{
    public class Material : Object { }
    public class MeshFilter : Component { }
}
