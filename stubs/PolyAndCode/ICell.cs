// Stands in for PolyAndCode's Recyclable Scroll Rect: the marker interface of a list cell that the scroll rect recycles.
namespace PolyAndCode.UI
{
    public interface ICell
    {
    }
}
