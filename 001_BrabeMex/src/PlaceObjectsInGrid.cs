using UnityEngine;

/// <summary>
/// Lays out this object's children in a grid, row by row from the top left, in local space.
/// </summary>
public class PlaceObjectsInGrid : MonoBehaviour
{
    [SerializeField, Min(1)] private int columns = 1;
    [SerializeField] private Vector2 spacing = Vector2.one;

    public void PlaceInGrid()
    {
        int cols = Mathf.Max(1, columns);
        for (int i = 0; i < transform.childCount; i++)
        {
            int row = i / cols;
            int col = i % cols;
            transform.GetChild(i).localPosition = new Vector3(col * spacing.x, -row * spacing.y, 0f);
        }
    }
}
