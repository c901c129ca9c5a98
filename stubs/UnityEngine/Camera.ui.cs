// Stands in for UnityEngine.Camera only as a name: the UI's members (Canvas.worldCamera, event cameras) need the type.
// The engine helper owns Camera; where its Camera lands, delete this file (or keep it if that Camera is partial).
namespace UnityEngine
{
    public partial class Camera : Behaviour { }
}
