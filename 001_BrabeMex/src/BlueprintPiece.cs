/*
 * A piece on the blueprint grid, tracked by an integer cell x, y and a world offset. Every
 * position change goes through UpdatePosition. It rejects a cell held by another piece, snaps the
 * transform to the grid cell, and raises onMove with the old and new cells so the blueprint can
 * keep its board in step.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class BlueprintPiece : MonoBehaviour
{
    /// <summary>
    /// Raised with the piece, the old cell and the new cell after each accepted move.
    /// </summary>
    public Action<BlueprintPiece, Vector2Int, Vector2Int> onMove;
    public Material defaultMat;
    [SerializeField] protected Blueprint blueprint;
    public MeshRenderer meshRenderer;
    public int x, y;
    public BoxCollider boxCollider;

    public bool isPlaceholder = false;

    public Vector3 positionOffset = new Vector3();
    public bool selectable = true;
    public bool withinStakes = false;

    protected virtual void Start()
    {
        if (meshRenderer != null)
        {
            defaultMat = meshRenderer.sharedMaterial;
        }
    }

    protected virtual void Awake()
    {
        // The start cell is local x and z less the offset, truncated, so local (3.7, 0, 5.2) with
        // no offset gives (3, 5). The snap happens before AddPiece, so the board does not hear of
        // it through onMove.
        x = (int)(transform.localPosition.x - positionOffset.x);
        y = (int)(transform.localPosition.z - positionOffset.y);

        MoveTo(x, y);
        blueprint.AddPiece(this);
    }

    /// <summary>
    /// Moves by a relative number of cells rather than to an absolute cell.
    /// </summary>
    public void Move(int _x, int _y)
    {
        UpdatePosition(new Vector2Int(x, y), new Vector2Int(_x + x, _y + y));
    }

    public void MoveTo(int _x, int _y)
    {
        UpdatePosition(new Vector2Int(x, y), new Vector2Int(_x, _y));
    }

    public void MoveTo(Vector2Int v)
    {
        UpdatePosition(new Vector2Int(x, y), new Vector2Int(v.x, v.y));
    }

    private void UpdatePosition(Vector2Int _old, Vector2Int _new)
    {
        if (blueprint.board.ContainsKey(_new) && blueprint.board[_new] != this)
        {
            Debug.Log($"Spot at ({_new.x},{_new.y}) occupied by {blueprint.board[_new]}");
            return;
        }

        transform.position = blueprint.grid.CellToWorld(new Vector3Int(_new.x, _new.y, 0)) + positionOffset;

        x = _new.x;
        y = _new.y;

        onMove?.Invoke(this, _old, _new);
    }

    #region Tools
    [Button]
    public void RotateClockwise()
    {
        // Turns 45 degrees about y and drops any x and z rotation.
        var angle = transform.rotation.eulerAngles.y + 45;
        transform.rotation = Quaternion.Euler(0, angle, 0);
    }

    [Button]
    public void RotateCounterClockwise()
    {
        var angle = transform.rotation.eulerAngles.y - 45;
        transform.rotation = Quaternion.Euler(0, angle, 0);
    }

    [Button]
    public void Down()
    {
        Move(0, -1);
    }

    [Button]
    public void Up()
    {
        Move(0, 1);
    }

    [Button]
    public void Left()
    {
        Move(-1, 0);
    }

    [Button]
    public void Right()
    {
        Move(1, 0);
    }
    #endregion

    /// <summary>
    /// Builds the placeholder as a copy of this object, then gives its piece the copy's renderer,
    /// this offset and this rotation.
    /// </summary>
    public void Select()
    {
        meshRenderer.sharedMaterial = blueprint.selectedMat;

        blueprint.placeholder.original = this.gameObject;
        
        blueprint.placeholder.GenerateMesh(true);
        var coliders = blueprint.placeholder.GetComponentsInChildren<Collider>();
        blueprint.placeholderPiece.piece.meshRenderer = blueprint.placeholder.copy.GetComponentInChildren<MeshRenderer>();

        blueprint.placeholderPiece.piece.positionOffset = positionOffset;

        blueprint.placeholder.transform.rotation = this.transform.rotation;
    }

    public void Deselect()
    {
        meshRenderer.sharedMaterial = defaultMat;
    }
}
