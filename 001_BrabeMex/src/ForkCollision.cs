using UnityEngine;

/// <summary>
/// This script is mainly used as a fork / ground contact parenting system.
/// So if the forks are inserted (forks are under the load) then any contact with the
/// ground on the load will be removed. While we are touching the ground we can move 
/// the forks under the load. This simply prevents the load from being parented to the
/// forks while touching the ground so it prevents artificial forces
/// 
/// In the long term sure there is a better way to do this. And there are a thousand 
/// but this works for now.
/// </summary>
public class ForkCollision : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform fork;
    [SerializeField] private ForkliftMotherboard motherboard;

    [Header("Settings")]
    [SerializeField] private float forkInsertedDistance = 0.7f;

    /// <summary>
    /// Counts open contacts with "Ground"-tagged colliders so that touching two ground pieces and
    /// leaving one does not count as leaving the ground.
    /// </summary>
    private int groundContactCount;
    /// <summary>
    /// While set, contacts are still counted but the load is neither parented nor unparented, so
    /// RefreshState can act on an accurate count later.
    /// </summary>
    private bool collisionHandlingSuppressed;

    public bool CollisionHandlingSuppressed => collisionHandlingSuppressed;
    public bool IsTouchingGround => groundContactCount > 0;

    public bool AreForksInserted
    {
        get
        {
            if (fork == null)
            {
                return false;
            }

            // Inserted means the fork pivot is within forkInsertedDistance of this object, e.g.
            // 0.5 units apart with the default 0.7 counts as inserted.
            return Vector3.Distance(fork.position, transform.position) <= forkInsertedDistance;
        }
    }

    private void Awake()
    {
        ValidateReferences();
    }

    private void Update()
    {
        bool insertedNow = AreForksInserted;

        // The forks are the only thing that should be able to do this!
        if (motherboard != null)
        {
            // Written every frame, so the motherboard's flag always mirrors this distance check
            // and any other writer is overwritten next frame.
            motherboard.forksInserted = insertedNow;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!collision.collider.CompareTag("Ground"))
        {
            return;
        }

        // Counted before the suppression check so the count stays right while suppressed.
        groundContactCount++;

        if (collisionHandlingSuppressed)
        {
            return;
        }

        HandleGrounded();
    }

    private void OnCollisionExit(Collision collision)
    {
        if (!collision.collider.CompareTag("Ground"))
        {
            return;
        }

        // Clamped at zero so an exit without a matching enter cannot push the count negative and
        // hide a later contact.
        groundContactCount = Mathf.Max(0, groundContactCount - 1);

        if (collisionHandlingSuppressed)
        {
            return;
        }

        // Only the last ground contact ending lets the load attach to the forks.
        if (groundContactCount > 0)
        {
            return;
        }

        HandleLeftGround();
    }

    /// <summary>
    /// If the forks are touching the ground remove the parent.
    /// </summary>
    private void HandleGrounded()
    {
        // The true argument keeps the world pose, so the load does not jump when detached.
        transform.SetParent(null, true);

        // If we are the motherboard's current load then clear it
        if (motherboard != null && motherboard.Load == transform)
        {
            motherboard.Load = null;
        }
    }

    /// <summary>
    /// If our forks are inserted and we are not touching the ground then parent.
    /// </summary>
    private void HandleLeftGround()
    {
        // Leaving the ground without forks underneath, such as being knocked off, leaves the load
        // unparented.
        if (!AreForksInserted)
        {
            return;
        }

        if (fork == null)
        {
            Debug.LogError($"[ForkCollision: {gameObject.name}] Cannot parent to the fork because Fork is null.", this);
            return;
        }

        // Parenting keeps the world pose, so the load rides the forks from where it already is.
        transform.SetParent(fork, true);

        if (motherboard != null)
        {
            motherboard.Load = transform;
        }
    }

    public void SetCollisionHandlingSuppressed(bool suppressed)
    {
        collisionHandlingSuppressed = suppressed;
        Debug.Log($"[ForkCollision: {gameObject.name}] Collision handling suppressed: {suppressed}.", this);
    }

    /// <summary>
    /// When the save is reset, we need to re-evaluate the current ground/fork state
    /// so the hitbox immediately obeys the new suppression state.
    /// </summary>
    public void RefreshState()
    {
        // While suppressed the current parent is left as it is, e.g. as a reset restored it.
        if (collisionHandlingSuppressed)
        {
            return;
        }

        // Ground contact wins over insertion, matching the collision callbacks.
        if (IsTouchingGround)
        {
            HandleGrounded();
            return;
        }

        if (AreForksInserted)
        {
            HandleLeftGround();
        }
    }

    private void ValidateReferences()
    {
        if (fork == null)
        {
            Debug.LogWarning($"[ForkCollision: {gameObject.name}] Fork is not assigned.", this);
        }

        if (motherboard == null)
        {
            Debug.LogWarning($"[ForkCollision: {gameObject.name}] Motherboard is not assigned.", this);
        }
    }
}
