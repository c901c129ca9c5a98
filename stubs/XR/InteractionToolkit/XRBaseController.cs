// Stands in for XR Interaction Toolkit's controllers (XRBaseController, ActionBasedController): plain components.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public abstract class XRBaseController : MonoBehaviour
    {
    }

    public class ActionBasedController : XRBaseController
    {
    }
}
