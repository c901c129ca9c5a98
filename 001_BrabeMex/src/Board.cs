/*
 * Holds a list of board pieces without duplicates and answers whether a cell is a key in its spot
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class Board : MonoBehaviour
{
    private Dictionary<Vector2Int, BoardPiece> spots = new Dictionary<Vector2Int, BoardPiece>();

    private List<BoardPiece> BoardPieces = new List<BoardPiece>();

    private Grid grid = null;

    public bool CheckCollision(Vector2Int pos)
    {
        return spots.ContainsKey(pos);
    }

    public void AddBoardPiece(BoardPiece BoardPiece)
    {
        // The Contains check keeps each piece listed once.
        if (!BoardPieces.Contains(BoardPiece))
        {
            BoardPieces.Add(BoardPiece);
        }
    }

    public void RemoveBoardPiece(BoardPiece BoardPiece)
    {
        if (BoardPieces.Contains(BoardPiece))
        {
            BoardPieces.Remove(BoardPiece);
        }
    }
}
