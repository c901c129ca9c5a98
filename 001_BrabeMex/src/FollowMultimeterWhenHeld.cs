using Autohand;
using UnityEngine;

// Ensure that the GameObject has an Autohand.Grabbable component
[RequireComponent(typeof(Autohand.Grabbable))]
public class FollowMultimeterWhenHeld : MonoBehaviour
{
    // Public reference to the multimeter's Grabbable component
    public Autohand.Grabbable multimeterGrabbable;

    // Public reference to the target transform to align with (e.g., an empty GameObject)
    public Transform followTarget;

    // Reference to the prong's own Autohand.Grabbable component
    private Autohand.Grabbable prongGrabbable;

    // Reference to the Rigidbody component for physics control
    private Rigidbody rb;

    // Store the original parent of the prong to revert upon reattachment
    private Transform originalParent;

    // Local positional offset relative to the followTarget
    private Vector3 localOffset;

    // Local rotational offset relative to the followTarget
    private Quaternion localRotation;

    // Flag to track if the prong was held in the previous frame
    private bool wasHeldLastFrame = false;

    // Flag to indicate whether the prong has been placed in the collider
    private bool isPlaced = false;

    // Initialization before the first frame update
    void Start()
    {
        // Cache references to required components
        prongGrabbable = GetComponent<Autohand.Grabbable>();
        rb = GetComponent<Rigidbody>();

        // Store the original parent for potential future use
        originalParent = transform.parent;

        // Calculate the initial local offset and rotation relative to the followTarget
        // This allows the prong to maintain its original position and orientation when reattached
        localOffset = followTarget.InverseTransformPoint(transform.position);
        // The offset is captured against followTarget at Start, so the prong must begin in its
        // attached pose.
        localRotation = Quaternion.Inverse(followTarget.rotation) * transform.rotation;
    }

    // Called once per frame, after all Update() calls have been completed
    void LateUpdate()
    {
        // Determine if the prong is currently held
        bool isHeld = prongGrabbable.IsHeld();

        // Detach the prong from the multimeter when it is first grabbed
        if (isHeld && !wasHeldLastFrame)
        {
            // These are edge checks against last frame, so detach and reattach run once per grab
            // and release, not every frame.
            DetachAndEnablePhysics();
        }

        // Reattach the prong to the multimeter when it is released and not placed
        if (!isHeld && wasHeldLastFrame && !isPlaced)
        {
            ReattachToMultimeter();
        }

        // Update the wasHeldLastFrame flag for the next frame
        wasHeldLastFrame = isHeld;

        // Continuously align the prong with the followTarget when not held and not placed
        if (!isHeld && !isPlaced)
        {
            // Apply the local offset and rotation to position the prong correctly
            transform.localPosition = localOffset;
            transform.localRotation = localRotation;
            // Snapping every frame while kinematic keeps the prong on the meter even though the
            // physics step would otherwise move it.
            rb.isKinematic = true;
            // Reset the Rigidbody's velocities to prevent unwanted physics movements
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            // Keep collisions enabled while attached
            rb.detectCollisions = true;
        }
    }

    /// <summary>
    /// Sets the placed state of the prong.
    /// </summary>
    /// <param name="placed">
    /// Set to true when the prong is inserted into the collider, false when removed.
    /// </param>
    public void SetPlaced(bool placed)
    {
        // Placing detaches even if unheld; removal always reattaches, even while the prong is
        // still in a hand.
        isPlaced = placed;
        if (placed)
        {
            // Detach the prong and enable physics
            DetachAndEnablePhysics();
        }
        else
        {
            // Reattach the prong to the multimeter
            ReattachToMultimeter();
        }
    }

    /// <summary>
    /// Detaches the prong from the multimeter and enables physics-based interactions.
    /// </summary>
    void DetachAndEnablePhysics()
    {
        // Detach by removing the parent, keeping world position to maintain its placement
        if (transform.parent != null)
        {
            transform.SetParent(null, true);
        }

        // Disable Rigidbody's isKinematic to allow physics interactions
        rb.isKinematic = false;

        // Enable collision detection
        rb.detectCollisions = true;
    }

    /// <summary>
    /// Reattaches the prong to the multimeter, aligning it with the followTarget.
    /// </summary>
    void ReattachToMultimeter()
    {
        // Re-parent the prong to the followTarget to ensure proper alignment
        if (transform.parent != followTarget)
        {
            // The pose is reapplied only on an actual reparent; when already parented, LateUpdate
            // does the snapping.
            transform.SetParent(followTarget, true);

            // Reapply the local offset and rotation to maintain original positioning
            transform.localPosition = localOffset;
            transform.localRotation = localRotation;
        }

        // Set Rigidbody to kinematic to prevent physics while attached
        rb.isKinematic = true;

        // Reset velocities to ensure no residual motion
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        // Keep collisions enabled while attached
        rb.detectCollisions = true;
    }
}
