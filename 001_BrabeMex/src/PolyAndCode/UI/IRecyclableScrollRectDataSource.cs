/*
 * Supplies the item count and fills a cell for a given index.
 */
namespace PolyAndCode.UI
{
    public interface IRecyclableScrollRectDataSource
    {
        int GetItemCount();
        void SetCell(ICell cell, int index);
    }
}
