using UnityEngine;

/// <summary>
/// The incoming side of a factory combine: a piece that, once made active (AlgebraPiece.ActivateSticky),
/// sticks to a FactoryPieceStickable with the same stickIndex that it hits hard enough. The
/// stickable decides whether to accept it; once accepted the piece is consumed and never sticks or
/// releases again.
/// </summary>
[DisallowMultipleComponent]
public class FactoryPieceSticky : MonoBehaviour
{
    [Tooltip("This index must match the stickable object to stick")]
    public int stickIndex;

    [Tooltip("Relative speed needed to stick, multiplied by the stickable's stickSpeedMultiplier")]
    [SerializeField] private float requiredStickSpeed = 1f;

    [HideInInspector] public Rigidbody body;
    [HideInInspector] public AlgebraPiece algebraPiece;

    /// <summary>Off until the piece is allowed to stick.</summary>
    [HideInInspector] public bool active = true;

    private bool consumed;
    private FactoryPieceStickable stuckTo;

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        algebraPiece = GetComponent<AlgebraPiece>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!active || consumed || !enabled) return;
        if (collision.collider == null || collision.contactCount == 0) return;

        FactoryPieceStickable stickable = collision.collider.GetComponentInParent<FactoryPieceStickable>();
        if (stickable == null || stickable.stickIndex != stickIndex) return;
        if (stickable.gameObject == gameObject) return;
        if (collision.relativeVelocity.magnitude < requiredStickSpeed * stickable.stickSpeedMultiplier) return;

        ContactPoint contact = collision.GetContact(0);
        stuckTo = stickable;
        stickable.Stick(this, contact.point, contact.normal);
        if (!consumed) stuckTo = null;
    }

    /// <summary>The stickable absorbed this piece: it stays with it for good.</summary>
    public void MarkConsumed()
    {
        consumed = true;
    }

    /// <summary>Lets go of the given stickable, unless it has already absorbed this piece.</summary>
    public void ForceRelease(FactoryPieceStickable from)
    {
        if (consumed || stuckTo != from) return;
        stuckTo = null;
    }
}
