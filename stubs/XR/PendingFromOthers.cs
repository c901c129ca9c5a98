// NOT an XR stand-in: empty placeholders for types other helpers own (engine: RaycastHit, Material, MeshFilter), only so that the XR stand-ins build on this branch. The lead deletes this file when merging theirs.
namespace UnityEngine
{
    public struct RaycastHit { }
}

namespace UnityEngine
{
    public class Material : Object { public Shader shader { get; set; } }
    public class MeshFilter : Component { }
}
