/*
 * A rectangle of grid cells that can tell whether a board piece lies wholly inside it. UpdateCube
 * fills the cell list from the origin and size, and OnValidate reruns it when those values change
 * in the editor. A gizmo draws the area.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoardArea : MonoBehaviour
{
    [SerializeField] private Board board;
    private Vector2 cube;

    [SerializeField] private Vector2Int bottomLeftOrigin;
    [SerializeField] private Vector2Int size;
    [SerializeField] private Vector2 offset;

    private List<Vector2Int> spots = new List<Vector2Int>();

    private void Awake()
    {
        if (board == null)
        {
            Debug.LogError("Board Area has no reference to grid.");
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each relative spot of the piece, shifted by its board position, must be in the area. With an
    /// empty cell list the loop never runs and the answer is true.
    /// </summary>
    public bool Encapsulates(BoardPiece boardPiece)
    {
        foreach (Vector2Int spot in this.spots)
        {
            foreach(Vector2Int pieceSpot in boardPiece.relativeSpots)
            {
                if (!this.spots.Contains(pieceSpot + boardPiece.boardPosition))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.5f);
        Gizmos.matrix = transform.localToWorldMatrix;

        Gizmos.DrawCube(new Vector3(bottomLeftOrigin.x + offset.x + size.x * 0.5f , 0, bottomLeftOrigin.y + offset.y + size.y * 0.5f), 
            Vector3.Scale(new Vector3(size.x, 1, size.y), transform.localScale));
    }

    public void UpdateCube()
    {
        spots.Clear();
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                // Origin (2,3) and size (2,2) give (2,3), (2,4), (3,3) and (3,4).
                var pos = new Vector2Int(bottomLeftOrigin.x + x, bottomLeftOrigin.y + y);
                if (!spots.Contains(pos))
                {
                    spots.Add(pos);
                }
            }
        }
    }

    private void OnValidate()
    {
        UpdateCube();
    }
}
