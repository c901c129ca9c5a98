/*
 * Gives the gaze UI a pivot, a size and the text to show for one object.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
public class GazeNumberTarget : MonoBehaviour
{
    [Header("Number Source (placeholder)")]
    [SerializeField] private int debugNumber = 7;

    [Header("Pivot / Size Source")]
    [SerializeField] private Renderer pivotRendererOverride;
    [SerializeField, Min(0f)] private float radiusPadding = 0.02f;

    AlgebraPiece piece;
    Renderer _renderer;
    float _cachedRadius;

    void Awake()
    {
        piece = GetComponent<AlgebraPiece>();
        _renderer = pivotRendererOverride ? pivotRendererOverride : GetComponentInChildren<Renderer>();

        if (_renderer != null)
        {
            var b = _renderer.bounds;
            Vector3 e = b.extents;
            // Largest half-extent of the renderer's world bounds plus padding, e.g. extents (0.05,
            // 0.1, 0.03) give 0.12; measured once, so later scaling is not reflected.
            _cachedRadius = Mathf.Max(e.x, Mathf.Max(e.y, e.z)) + radiusPadding;
        }
        else
        {
            _cachedRadius = 0.1f + radiusPadding;
        }
    }

    public Vector3 GetPivotWorld() => transform.position;
    public float GetRadiusWorld() => _cachedRadius;

    public string GetDisplayNumber()
    {
        if (piece == null)
        {
            return debugNumber.ToString();
        }

        // Without an AlgebraPiece the debug number is shown; otherwise the capability is shown
        // only once that piece type is unlocked, else a question mark.
        return AlgebraPieceRevealRegistry.IsUnlocked(piece.pieceType) ? piece.Capability.ToString() : "?";
    }

    public AlgebraPieceType GetPieceTypeOrDefault()
    {
        return piece != null ? piece.pieceType : AlgebraPieceType.Bolt;
    }
}
