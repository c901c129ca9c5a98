// Stands in for XR Interaction Toolkit namespaces that the parts import without calling into (Filtering, Interactors.Casters, Content.Interaction): one interface each so that the namespace exists.
namespace UnityEngine.XR.Interaction.Toolkit.Filtering
{
    public interface IXRHoverFilter { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors.Casters
{
    public interface IInteractionCaster { }
}

namespace UnityEngine.XR.Content.Interaction
{
    public interface IXRContentInteraction { }
}
