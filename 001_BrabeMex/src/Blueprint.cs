/*
 * Keeps a width-by-height grid of occupied cells for placed pieces. It also draws two outlines:
 * the fixed board rectangle and a closed polygon through a ring of stakes. Pieces register through
 * AddPiece, and their onMove events drive UpdateBoard, so the board dictionary follows each
 * piece's cell as it moves. Stakes form a circular doubly linked list entered at rootStake;
 * adding, removing or moving one rebuilds the stake outline and a mesh of walls and caps. OnEnable
 * sizes the collider and outline and rebuilds the board from the registered pieces.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Blueprint : MonoBehaviour
{
    [SerializeField] private LineRenderer absoluteBounds;
    [SerializeField] private LineRenderer stakeBounds;
    public Material selectedMat;
    public Material highlightMat;
    public Material collideMat;
    [SerializeField] private BlueprintController controller;
    private BoxCollider collider;
    public int width = 12;
    public int height = 12;
    /// <summary>
    /// Maps each occupied cell to its piece; closedSpotsDebug lists the same cells for viewing in
    /// the inspector.
    /// </summary>
    public Dictionary<Vector2Int, BlueprintPiece> board = new Dictionary<Vector2Int, BlueprintPiece>();
    public Grid grid;
    [SerializeField] private List<Vector2Int> closedSpotsDebug = new List<Vector2Int>();
    [SerializeField] private List<BlueprintPiece> pieces = new List<BlueprintPiece>();
    public PlaceholderMesh placeholder;
    public BlueprintPiecePlaceholder placeholderPiece;
    public GameObject stakeCreatorPrefab;

    [SerializeField] private MeshCollider stakesCollider;
    private Mesh boundsMesh;
    [SerializeField] private MeshRenderer boundsMeshRenderer;
    [SerializeField] private MeshFilter boundsMeshFilter;

    /// <summary>
    /// UpdateStakeBounds walks exactly this many links from rootStake, so it has to match the
    /// number of stakes in the ring.
    /// </summary>
    public int stakeCount = 0;
    public BlueprintStake rootStake;

    /// <summary>
    /// Splices the stake between prev and next, which must both be set, and rebuilds the outline
    /// once the count includes it.
    /// </summary>
    public void AddStake(BlueprintStake stake, BlueprintStake prev, BlueprintStake next)
    {
        stake.onMove += (a, b, c) =>
        {
            UpdateStakeBounds();
        };

        stake.nextStake = next;
        next.prevStake = stake;

        stake.prevStake = prev;
        prev.nextStake = stake;

        stakeCount++;
        UpdateStakeBounds();

        stake.UpdateMeasurement();
    }

    /// <summary>
    /// Unlinks the stake by joining its neighbours; if it was the root, the root moves on to its
    /// next stake so the walk still starts inside the ring.
    /// </summary>
    public void RemoveStake(BlueprintStake stake)
    {
        if (pieces.Contains(stake))
        {
            pieces.Remove(stake);
        }

        stake.prevStake.nextStake = stake.nextStake;
        stake.nextStake.prevStake = stake.prevStake;

        stake.onMove -= (a, b, c) =>
        {
            UpdateStakeBounds();
        };

        stakeCount--;

        if (rootStake == stake)
        {
            rootStake = stake.nextStake;
        }

        UpdateStakeBounds();
    }

    /// <summary>
    /// Rebuilds the outline and wall mesh by walking the ring from rootStake. Vertices 0..n-1 are
    /// the stakes and n..2n-1 the same points 1.5 units up. Each stake adds nine indices: two
    /// triangles for the wall to its next stake and one cap triangle, alternating bottom and top.
    /// With n = 4, stake 3's wall is 3,0,7 and 0,4,7, and the caps are 0,1,2 then 5,6,7 then 2,3,0
    /// then 7,4,5.
    /// </summary>
    private void UpdateStakeBounds()
    {
        // The extra point repeats the root at the end to close the loop.
        stakeBounds.positionCount = stakeCount + 1;

        Vector3[] vertices = new Vector3[stakeCount * 2];
        int[] tris = new int[stakeCount * 9];

        int tri = 0;
        BlueprintStake current = rootStake;

        for (int i = 0; i < stakeCount; i++)
        {
            stakeBounds.SetPosition(i, current.transform.localPosition);
            vertices[i] = current.transform.localPosition;
            vertices[i + stakeCount] = current.transform.localPosition + new Vector3(0, 1.5f, 0);

            // Outer walls
            // Bottom
            tris[tri++] = i;
            tris[tri++] = (i + 1) % stakeCount;
            tris[tri++] = stakeCount + i;

            // Top
            tris[tri++] = (i + 1) % stakeCount;
            tris[tri++] = (i + 1) % stakeCount + stakeCount;
            tris[tri++] = stakeCount + i;

            // Inner Walls
            if (i % 2 == 0)
            {
                tris[tri++] = i;
                tris[tri++] = (i + 1) % stakeCount;
                tris[tri++] = (i + 2) % stakeCount;
            }
            else
            {
                tris[tri++] = i + stakeCount;
                tris[tri++] = (i + 1) % stakeCount + stakeCount;
                tris[tri++] = (i + 2) % stakeCount + stakeCount;
            }

            current = current.nextStake;
        }

        boundsMesh = new Mesh();
        boundsMesh.Clear();
        boundsMesh.vertices = vertices;
        boundsMesh.triangles = tris;
        boundsMeshFilter.mesh = boundsMesh;

        stakeBounds.SetPosition(stakeCount, rootStake.transform.localPosition);
    }

    void OnEnable()
    {
        collider = GetComponent<BoxCollider>();

        controller.blueprint = this;
        // Integer division centres the collider on the board: width 12 gives x = 6.
        collider.center = new Vector3(width / 2, 0, height / 2);
        collider.size = new Vector3(width, collider.size.y, height);

        // Five corners, the last repeating the first, close the rectangle.
        Vector3[] bounds = new Vector3[5]
        {
            new Vector3(0, 0, 0),
            new Vector3(width, 0, 0),
            new Vector3(width, 0, height),
            new Vector3(0, 0, height),
            new Vector3(0, 0, 0)
        };
        absoluteBounds.positionCount = 5;
        absoluteBounds.SetPositions(bounds);

        // The board is rebuilt from the registered pieces, so a piece that added itself before
        // enabling keeps its cell, as AddPiece placed it.
        board.Clear();
        closedSpotsDebug.Clear();
        foreach (var piece in pieces)
        {
            Vector2Int pos = new Vector2Int(piece.x, piece.y);
            // TryAdd keeps the first listed piece for a cell; later pieces on that cell stay
            // registered but do not take it.
            if (board.TryAdd(pos, piece))
            {
                closedSpotsDebug.Add(pos);
            }
        }
    }

    #region Adding/Getting Pieces To/From Board
    /// <summary>
    /// Registers the piece once and follows its moves. If its cell is already taken, the error is
    /// logged, and the piece stays listed and subscribed without claiming the cell.
    /// </summary>
    public void AddPiece(BlueprintPiece piece)
    {
        if (!pieces.Contains(piece))
        {
            pieces.Add(piece);
        }

        Vector2Int pos = new Vector2Int(piece.x, piece.y);

        piece.onMove += UpdateBoard;

        if (!board.ContainsKey(pos))
        {
            board.Add(pos, piece);
            closedSpotsDebug.Add(pos);
        }
        else
        {
            Debug.LogError("Conflicting pieces!");
        }
    }

    /// <summary>
    /// Unregisters the piece, stops following its moves and clears the entry at its current cell.
    /// </summary>
    public void Remove(BlueprintPiece piece)
    {
        if (pieces.Contains(piece))
        {
            pieces.Remove(piece);
        }

        Vector2Int pos = new Vector2Int(piece.x, piece.y);

        piece.onMove -= UpdateBoard;

        board.Remove(pos);
        closedSpotsDebug.Remove(pos);
    }

    private void UpdateBoard(BlueprintPiece piece, Vector2Int oldPos, Vector2Int newPos)
    {
        // The old cell is freed only when this piece holds it, so a move never frees a cell
        // another piece occupies.
        if (board.TryGetValue(oldPos, out BlueprintPiece occupant) && occupant == piece)
        {
            board.Remove(oldPos);
            closedSpotsDebug.Remove(oldPos);
        }

        // Placeholder pieces free their old cell but never claim a new one. UpdatePosition only
        // moves onto a free cell or one held by this piece. When the piece sits only on oldPos,
        // that cell is cleared first, so Add finds no existing key, even for a move onto the same
        // cell.
        if (!piece.isPlaceholder)
        {
            board.Add(newPos, piece);
            closedSpotsDebug.Add(newPos);
        }
    }

    /// <summary>
    /// Returns null outside 0..width-1 by 0..height-1, false for an occupied cell and true for a
    /// free one; x = 12 on a 12-wide board gives null.
    /// </summary>
    public bool? CheckSpotFree(int x, int y)
    {
        if (x >= width || y >= height || y < 0 || x < 0)
        {
            return null;
        }

        if (board.ContainsKey(new Vector2Int(x, y)))
        {
            return false;
        }

        return true;
    }

    public bool? CheckSpotFree(Vector2Int v)
    {
        return CheckSpotFree(v.x, v.y);
    }
    #endregion

    #region Tools
    [Button]
    public void ResetTool()
    {
        // Lays the registered pieces out row by row from (0,0), wrapping after width columns: on a
        // 12-wide board the 13th piece goes to (0,1).
        int x = 0;
        int y = 0;

        foreach (BlueprintPiece piece in pieces)
        {
            Vector2Int pos = new Vector2Int(x, y);
            // The target cell is cleared first because MoveTo refuses a cell held by another
            // piece.
            if (board.ContainsKey(pos))
            {
                board.Remove(pos);
                closedSpotsDebug.Remove(pos);
            }

            piece.MoveTo(x, y);
            x = (x + 1) % width;

            if (x == 0) y++;
        }
    }
    #endregion
}
