/*
 * A board piece whose cell is its local x and z truncated to integers; by default it covers only
 * its own cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardPiece : MonoBehaviour
{
    [SerializeField] private Board board;

    public HashSet<Vector2Int> relativeSpots;
    public Vector2Int boardPosition;

    public BoardPiece()
    {
        relativeSpots = new HashSet<Vector2Int> { new Vector2Int(0, 0)};
    }

    private void Awake()
    {
        if (board == null)
        {
            // Without a board the object is disabled.
            Debug.LogError("Board piece has no reference to board.");
            this.gameObject.SetActive(false);
        }

        boardPosition = new Vector2Int((int)transform.localPosition.x, (int)(transform.localPosition.z));
    }
}
