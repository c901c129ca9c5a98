// Stands in for UnityEngine.Rendering.SortingGroup: keeps its sorting layer and order; nothing is drawn.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}
