// Stands in for TextMeshPro's TMPro.TMP_SubMesh and TMP_SelectionCaret: parts of a text object; a sub mesh's renderer is its object's.
using UnityEngine;

namespace TMPro
{
    public class TMP_SubMesh : MonoBehaviour
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
    // In the engine this derives from UnityEngine.UI.MaskableGraphic.
    public class TMP_SelectionCaret : UnityEngine.UI.MaskableGraphic { }
}
