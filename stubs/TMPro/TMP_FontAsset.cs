// Stands in for TextMeshPro's TMPro.TMP_FontAsset: a font asset, nothing drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }
}
