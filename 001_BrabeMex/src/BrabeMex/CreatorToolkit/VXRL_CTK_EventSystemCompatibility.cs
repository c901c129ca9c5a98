/*
 * Destroys its own GameObject, children included, as soon as the toolkit initializes this
 * component.
 */
using UnityEngine.EventSystems;

namespace BrabeMex.CreatorToolkit
{
    public class VXRL_CTK_EventSystemCompatibility : CreatorToolkitBehaviour
    {
        public override int InitializationOrder => 0;

        protected override void OnInitializeToolkit()
        {
            Destroy(gameObject);
        }
    }
}
