/*
 * Moves a creature in random walk-and-turn cycles on the instance that has control, and mirrors
 * its turning and animation on the other instances. While in control and not frozen, Update starts
 * a Wander coroutine: wait, accelerate, coast to a stop, wait, then turn. It also pushes the
 * selection bubble's Rigidbody forward at the current speed. When the wall raycast hits or the
 * ground raycast misses, Update cancels the cycle and runs ReactAndTurn instead. StopEverything is
 * the shared reset: it stops both coroutines, zeroes speed and can send the final rotation over
 * "sync_rotation". StreamWrite and StreamRead carry animator speed, the toggle freeze and the turn
 * direction to the other copies, which apply them in Update and LateUpdate.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class SpawnableWanderingCreature : MonoBehaviour, CreatorSpace.SelectionBubble.IPeer
{
    [SerializeField, BoxGroup("Movement"), Range(0.1f, 50f)] float moveSpeed = 3;
    [SerializeField, BoxGroup("Movement"), Range(0.1f, 10f)] float acceleration = 0.5f;
    [SerializeField, BoxGroup("Movement"),Range(0.1f, 5f)] float minWalkWait = 1;
    [SerializeField, BoxGroup("Movement"), Range(0.1f, 5f)] float maxWalkWait = 4;
    [SerializeField, BoxGroup("Movement"), Range(0.1f, 5)] float minWalkTime = 1;
    [SerializeField, BoxGroup("Movement"), Range(0.1f, 5)] float maxWalkTime = 5;
    
    [SerializeField, BoxGroup("Rotation"), Range(0.1f, 100f)] float rotationSpeed = 100;
    [SerializeField, BoxGroup("Rotation"), Range(0.1f, 5f)] float minRotTime = 1;
    [SerializeField, BoxGroup("Rotation"), Range(0.1f, 5f)] float maxRotTime = 3;
    [SerializeField, BoxGroup("Rotation"), Range(0.1f, 5f)] float minRotWait = 1;
    [SerializeField, BoxGroup("Rotation"), Range(0.1f, 5f)] float maxRotWait = 4;

    [SerializeField, BoxGroup("Reacting")] bool requireGrounded;
    [SerializeField, BoxGroup("Reacting")] LayerMask groundLayer;
    [SerializeField, BoxGroup("Reacting")] float checkGroundDistance = 1;
    [SerializeField, BoxGroup("Reacting")] float checkWallDistance = 1;

    [SerializeField, BoxGroup("Reacting")] float reactionFreezeTime = 0.5f;
    [SerializeField, BoxGroup("Reacting")] float reactionTurnTime = 1f;
    
    [SerializeField, BoxGroup("References")] Transform groundChecker;
    [SerializeField, BoxGroup("References")] Transform wallChecker;
    [SerializeField, BoxGroup("References")] Transform rotationRoot;
    
    [SerializeField, BoxGroup("References")] GameObject toggleObject;
    
    [SerializeField, BoxGroup("References")] Animator animator;
    [SerializeField, BoxGroup("Animator"), ShowIf("AnimatorExists")] float animatorMaxSpeed = 8;
    [SerializeField, BoxGroup("Animator"), ShowIf("AnimatorExists")] float animatorSpeedModifier = 1f;

    /// <summary>
    /// Used by the ShowIf attributes to hide the animator tuning fields while no Animator is
    /// assigned.
    /// </summary>
    private bool AnimatorExists => animator;

    private readonly string movingSpeedField = "MoveSpeed";
    private readonly string speedModifierField = "SpeedModifier";
    
    private bool isFrozenFromToggle;
    private bool isFrozenFromGrab;
    private bool IsFrozen => isFrozenFromToggle || isFrozenFromGrab;
    
    private bool inControl;
    private int isRotating = 0; // 0: None, 1: Right, -1: Left
    private bool isWalking;
    private bool isAccelerating;
    private float currentSpeed;

    private float animatorPrevSpeed;
    private float animatorCurrSpeed;

    private Rigidbody rb;
    private RaycastHit floorHit;

    private Coroutine wanderingCoroutine;
    private Coroutine reactingCoroutine;
    
    private CreatorSpace.SelectionBubble.IPeer peer;

    private void Start()
    {
        // Peer setup waits for the selection bubble. Until then peer is null, so StopEverything
        // skips the rotation sync, and rb is not yet set.
        CreatorSpace.SelectionBubble.OnBubbleReady(gameObject, bubble =>
        {
            peer = this;
            peer.RegisterPeer();
            rb = peer.GetBubble().bubbleRigidbody;
        });
    }

    public void RegisterMessages()
    {
        // Applying a received rotation also clears isRotating, so a copy that was turning stops
        // and settles on the sender's orientation.
        peer.RegisterMessage("sync_rotation", 
            (float x, float y, float z, float w) =>
        {
            SyncRotation(x, y, z, w);
        });
    }

    public void SetControl(bool toggle)
    {
        inControl = toggle;
    }

    public void FreezeFromToggle()
    {
        // Each call flips the toggle freeze. Only the change into frozen stops movement;
        // unfreezing leaves both coroutines null, so Update begins a fresh Wander cycle.
        isFrozenFromToggle = !isFrozenFromToggle;
        if (isFrozenFromToggle)
        {
            StopEverything();
        }
    }

    public void FreezeFromGrab(bool value)
    {
        // Grab freeze is set rather than flipped. It is independent of the toggle freeze, and the
        // creature stays still while either one holds (IsFrozen).
        isFrozenFromGrab = value;
        if (isFrozenFromGrab)
        {
            StopEverything();
        }
    }

    private void OnDisable()
    {
        StopEverything();
    }

    void Update()
    {
        // When activeSelf equals the frozen flag the object is out of step, so SetActive runs only
        // on a change: the object is shown while not toggle-frozen and hidden while toggle-frozen.
        if (toggleObject && toggleObject.activeSelf == isFrozenFromToggle)
        {
            toggleObject.SetActive(!isFrozenFromToggle);
        }
        if (IsFrozen) return;

        // Turning runs before the control check, so copies without control still spin from the
        // streamed isRotating. The turn is about rotationRoot's up axis at rotationSpeed degrees
        // per second, e.g. 100 * 0.02 s = 2 degrees in that frame.
        if (isRotating != 0)
        {
            rotationRoot.Rotate(isRotating * rotationSpeed * Time.deltaTime * rotationRoot.up, Space.World);
        }

        if (!inControl) return;
        
        // A new cycle starts only when neither Wander nor ReactAndTurn is running; each clears its
        // own field through StopEverything when it ends. Random.Range(0, 2) on ints excludes 2, so
        // the direction is 0 or 1.
        if (wanderingCoroutine == null && reactingCoroutine == null)
        {
            float randomRotTime = Random.Range(minRotTime, maxRotTime);
            float randomRotWait = Random.Range(minRotWait, maxRotWait);
            int randomRotDir = Random.Range(0, 2);
            float randomWalkWait = Random.Range(minWalkWait, maxWalkWait);
            float randomWalkTime = Random.Range(minWalkTime, maxWalkTime);
            wanderingCoroutine = StartCoroutine(Wander(randomRotTime, randomRotWait, randomRotDir, randomWalkWait, randomWalkTime));
        }


        // With requireGrounded off, ground is treated as present and no ground raycast is made
        // here, so floorHit keeps whatever the last cast stored.
        bool groundBelow = !requireGrounded || IsGroundBelow();
        bool wallAhead = IsWallAhead();
        if (isWalking)
        {
            if (wallAhead || !groundBelow)
            {
                // StopEverything clears isWalking, so the move step below is skipped this frame
                // and the reaction starts with speed already at zero.
                StopEverything();
                int randomRotDir = Random.Range(0, 2);
                reactingCoroutine = StartCoroutine(ReactAndTurn(randomRotDir));
            }
        }

        if (isWalking && groundBelow)
        {
            Vector3 movement = currentSpeed * Time.deltaTime * rotationRoot.forward;
            // The step is projected onto the plane of the floor normal from the ground raycast, so
            // on a slope the creature moves along the surface.
            rb.MovePosition(rb.position + Vector3.ProjectOnPlane(movement, floorHit.normal));
        }

        // Speed changes linearly by acceleration per second and is clamped to 0..moveSpeed. With
        // the defaults 0.5 and 3, full speed takes 6 s, and after 2 s of accelerating (speed 1)
        // coasting back to zero takes another 2 s.
        if (isAccelerating && currentSpeed < moveSpeed)
        {
            currentSpeed += acceleration * Time.deltaTime;
            currentSpeed = Mathf.Clamp(currentSpeed, 0, moveSpeed);
        }
        else if (!isAccelerating && currentSpeed > 0)
        {
            currentSpeed -= acceleration * Time.deltaTime;
            currentSpeed = Mathf.Clamp(currentSpeed, 0, moveSpeed);
        }
    }
    
    private void SyncRotation(float x, float y, float z, float w)
    {
        isRotating = 0;
        rotationRoot.rotation = new Quaternion(x, y, z, w);
    }

    
    IEnumerator Wander(float randomRotTime, float randomRotWait, int randomRotDir, float randomWalkTime, float randomWalkWait)
    {
        // The first wait is the idle pause before walking. The second sets how long the creature
        // accelerates; after it, the creature decelerates and Wander waits until speed reaches 0.
        yield return new WaitForSeconds(randomWalkTime);
        
        isWalking = true;
        isAccelerating = true;
        
        yield return new WaitForSeconds(randomWalkWait);
        
        isAccelerating = false;
        
        yield return new WaitUntil(() => currentSpeed <= 0);
        
        isWalking = false;
        yield return new WaitForSeconds(randomRotWait);

        // Direction 0 turns left (-1) and 1 turns right (1), matching the encoding of isRotating.
        isRotating = randomRotDir == 0 ? -1 : 1;
        yield return new WaitForSeconds(randomRotTime);

        isRotating = 0;
        // isRotating is already 0 here, so without forceSync StopEverything would send no final
        // rotation. It also nulls wanderingCoroutine, so Update starts the next cycle.
        StopEverything(true);
    }

    IEnumerator ReactAndTurn(int randomRotDir)
    {
        isWalking = false;
        isAccelerating = false;
        // Freeze, then turn for reactionTurnTime. With requireGrounded set, this repeats until the
        // ground raycast hits again; otherwise it runs once. The wall is not checked again inside
        // this loop.
        do
        {
            yield return new WaitForSeconds(reactionFreezeTime);
            isRotating = randomRotDir == 0 ? -1 : 1;
            yield return new WaitForSeconds(reactionTurnTime);
            isRotating = 0;
        } while (requireGrounded && !IsGroundBelow());
        StopEverything(true);
    }

    private void StopEverything(bool forceSync = false)
    {
        if (wanderingCoroutine != null)
        {
            StopCoroutine(wanderingCoroutine);
        }
        wanderingCoroutine = null;
        
        if (reactingCoroutine != null)
        {
            StopCoroutine(reactingCoroutine);
        }
        reactingCoroutine = null;
        
        isWalking = false;
        isAccelerating = false;
        currentSpeed = 0;
        animatorCurrSpeed = 0;

        // The sync check must come before isRotating is cleared. A rotation is sent when forced or
        // when a turn is cut short, so the other copies end on the same rotation.
        if (peer != null && (forceSync || isRotating != 0))
        {
            Quaternion rotation = rotationRoot.rotation;
            peer.Send("sync_rotation", rotation.x, rotation.y, rotation.z, rotation.w);
        }
        isRotating = 0;
    }
    
    private bool IsGroundBelow()
    {
        Vector3 origin = groundChecker.position;
        // Ray length scales with the magnitude of the world scale vector, not a single axis. At
        // uniform scale 1 that magnitude is sqrt(3) ≈ 1.73, so a checkGroundDistance of 1 casts
        // about 1.73 units.
        float distance = checkGroundDistance * transform.lossyScale.magnitude;
        Vector3 direction = -groundChecker.up;
        
        // Only colliders on groundLayer count as ground, and floorHit is overwritten on every
        // call, including misses.
        bool isGround = Physics.Raycast(origin, direction, out RaycastHit hit, distance, groundLayer);
        floorHit = hit;
        return isGround;
    }

    private bool IsWallAhead()
    {
        Vector3 origin = wallChecker.position;
        float distance = checkWallDistance * transform.lossyScale.magnitude;
        Vector3 direction = wallChecker.forward;
        
        // No layer mask is given, so the wall ray uses Physics' default raycast layers.
        return Physics.Raycast(origin, direction, distance);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        // Draws the same rays, at the same lengths, that IsGroundBelow and IsWallAhead cast:
        // ground in blue and wall in red.
        Vector3 rayGroundOrigin = groundChecker.position;
        float rayGroundDistance = checkGroundDistance * transform.lossyScale.magnitude;
        Vector3 rayGroundDirection = -groundChecker.up * rayGroundDistance;
        Gizmos.DrawLine(rayGroundOrigin, rayGroundOrigin + rayGroundDirection);
        
        Gizmos.color = Color.red;
        Vector3 rayWallOrigin = wallChecker.position;
        float rayWallDistance = checkWallDistance * transform.lossyScale.magnitude;
        Vector3 rayWallDirection = wallChecker.forward * rayWallDistance;
        Gizmos.DrawLine(rayWallOrigin, rayWallOrigin + rayWallDirection);
    }

    /**
     * Updates Animator after all movement stuff gets done in Update 
     */
    private void LateUpdate()
    {
        if (!animator) return;

        // The controlling copy derives the value from its speed, e.g. 3 / 8 = 0.375 with the
        // default animatorMaxSpeed. Other copies skip this and get animatorCurrSpeed from
        // StreamRead.
        if (inControl)
        {
            float normalizedSpeed = currentSpeed / animatorMaxSpeed;
            if (Mathf.Abs(animatorCurrSpeed - normalizedSpeed) > Mathf.Epsilon)
            {
                animatorPrevSpeed = animatorCurrSpeed;
                animatorCurrSpeed = normalizedSpeed;
            }
        }

        // Parameters are not written when the last recorded change left the previous and current
        // values equal.
        if (Mathf.Abs(animatorCurrSpeed - animatorPrevSpeed) < Mathf.Epsilon)
        {
            return;
        }

        // SpeedModifier is the normalized speed times animatorSpeedModifier, e.g. 0.375 * 1 =
        // 0.375.
        float speedModifier = animatorCurrSpeed * animatorSpeedModifier;
        animator.SetFloat(movingSpeedField, animatorCurrSpeed);
        animator.SetFloat(speedModifierField, speedModifier);
    }
    
    public object[] StreamWrite()
    {
        // The order is fixed and read back by index in StreamRead: speed, toggle freeze, turn
        // direction.
        return new object[]
        {
            animatorCurrSpeed,
            isFrozenFromToggle,
            isRotating
        };
    }

    public void StreamRead(object[] data)
    {
        if (data == null || data.Length == 0) return;
        
        // The old value becomes the previous one, so LateUpdate sees the change and pushes it to
        // the animator.
        animatorPrevSpeed = animatorCurrSpeed;
        animatorCurrSpeed = (float)data[0];

        // Each later field is read only when the array is long enough, so shorter payloads leave
        // those flags unchanged. Index 3 (grab freeze) is read only when a sender includes it.
        if (data.Length > 1)
        {
            isFrozenFromToggle = (bool)data[1];
        }

        if (data.Length > 2)
        {
            isRotating = (int)data[2];
        }

        if (data.Length > 3)
        {
            isFrozenFromGrab = (bool)data[3];
        }
    }

    [Button]
    void ForceStart()
    {
        // Inspector button that enables control and takes rb from a parent Rigidbody instead of
        // waiting for the selection bubble. Peer stays null, so no rotation sync is sent.
        SetControl(true);
        rb = GetComponentInParent<Rigidbody>();
    }
}
