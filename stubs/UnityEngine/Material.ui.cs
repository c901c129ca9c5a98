// Stands in for UnityEngine.Material only as a name: Graphic.material needs the type.
// The engine helper owns Material; where its Material lands, delete this file (or keep it if that Material is partial).
namespace UnityEngine
{
    public partial class Material : Object { }
}
