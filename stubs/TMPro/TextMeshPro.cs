// Stands in for TextMeshPro's TMPro.TextMeshPro: text in the world, drawn by a mesh renderer.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }
}
