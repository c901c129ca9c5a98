// Stands in for UnityEngine.Grid (the cell layout component): rectangular cells of cellSize, counted from the grid's
// own origin; an axis of size zero holds one layer of cells.
namespace UnityEngine
{
    public class Grid : Behaviour
    {
        public Vector3 cellSize = new Vector3(1f, 1f, 0f);

        public Vector3Int LocalToCell(Vector3 localPosition)
        {
            return new Vector3Int(ToCell(localPosition.x, cellSize.x), ToCell(localPosition.y, cellSize.y), ToCell(localPosition.z, cellSize.z));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            return transform.TransformPoint(Vector3.Scale(cellPosition, cellSize));
        }

        static int ToCell(float value, float size) => size > 0f ? Mathf.FloorToInt(value / size) : 0;
    }
}
