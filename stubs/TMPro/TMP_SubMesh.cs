// Stands in for TextMeshPro's TMPro.TMP_SubMesh and TMP_SelectionCaret: parts of a text object, no members of their own here.
using UnityEngine;

namespace TMPro
{
    public class TMP_SubMesh : MonoBehaviour { }
    // In the engine this derives from UnityEngine.UI.MaskableGraphic.
    public class TMP_SelectionCaret : UnityEngine.UI.MaskableGraphic { }
}
