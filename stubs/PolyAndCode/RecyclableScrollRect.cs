// Stands in for PolyAndCode's Recyclable Scroll Rect: a scroll rect that keeps the data source it is given (it lays out no cells).
using UnityEngine.UI;

namespace PolyAndCode.UI
{
    public class RecyclableScrollRect : ScrollRect
    {
        public IRecyclableScrollRectDataSource DataSource;
    }
}
