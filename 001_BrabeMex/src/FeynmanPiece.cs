using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using System;
using TelegramSystem;
using System.Diagnostics;
using Debug = UnityEngine.Debug; 

/// <summary>
/// A networked diagram piece. It tracks its spawn pose for refilling the tray and snaps into a slot
/// with a tween when released over a board.
/// </summary>
public class FeynmanPiece : MonoBehaviourPun, ILazyTelegram
{
    public OnReleaseEvent ReleaseEvent; // When the player releases the particle
    public delegate void OnReleaseEvent();

    public FeynmanPieceTypes pieceType;
    [ShowIf("pieceType", FeynmanPieceTypes.ParticleLetters)]
    public FeynmanLetterTypes letterType;

    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeOutBack; // Ease type for snapping animation
    [SerializeField] private float lerpDuration = 0.5f; // Time to animate the snap

    public bool isPieceInSlot; // Check if the particle is snapped into a slot
    public Vector3 spawnPosition { get; private set; } // Spawn position of the particle
    public Quaternion spawnRotation { get; private set; } // Spawn rotation of the particle
    /// <summary>
    /// Throws if called before Initialize has cached the grabbable.
    /// </summary>
    public bool isHeld { get { return grabbable.IsHeld(); } }
    public bool hasPieceAwardedPoints { get; set; } = false;

    public Grabbable grabbable { get; private set; } // Grabbable component
    private FeynmanSlot targetSlot; // Current target slot
    private int spawnLimit; // Spawn limit for pieces connected to this particle
    public int SpawnLimit { get { return spawnLimit; } }
    [HideInInspector] public FeynmanDiagram currentlyConnectedDiagram; // used to differentiate between particles attached to the diagram and in the tray
    [HideInInspector] public bool hasBeenUsedToSpawnOtherPiece;    
    public bool arrowIsFacingSquiggle { get; private set; }
    #region UnityLifeCycle
    void Awake()
    {
        spawnPosition = transform.position;
        spawnRotation = transform.rotation;
        // The same cap applies to every type of piece, counted per prefab name by the spawner: 30
        // × 6 = 180.
        spawnLimit = 30 * 6; // 180 
    }

    // Start is called before the first frame update
    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        grabbable = GetComponent<Grabbable>();
        grabbable.onRelease.AddListener(OnRelease);
        grabbable.onGrab.AddListener(OnGrab);
    }
    #endregion

    #region AutoHandEvents
    #region Grab/Release
    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Grabbing a placed piece frees its slot on all clients before it moves away.
        if (isPieceInSlot)
            RemoveParticleFromSlotNetworked();
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {
        // Fires only once the last hand lets go, so passing the piece between hands does not snap
        // it.
        if (grabbable.HeldCount(true,true,true) == 0)
        {
            ReleaseEvent?.Invoke(); // Trigger the release event if no other colliders are holding the object
        }

        
    }
    #endregion


    #endregion

    #region Snapping

    // Method to initiate snapping to the closest empty slot
    public void SnapToSlot(FeynmanSlot slot)
    {
        // IsSlotLocked also covers slots that are merely occupied, so a second snap into a filled
        // slot is refused.
        if (slot == null || slot.IsSlotLocked)
        {
            Debug.LogWarning($"{this.name}: Tried to snap to invalid or locked slot {slot?.name}"); // if the slot is locked, it means that another particle is trying to snap into that same slot on a different client, so do not allow it to 
            return;
        }


        slot.LockSlot();

        grabbable.ForceHandsRelease();
        // Grabbing is disabled during the tween and re-enabled in OnSnapComplete, so the animation
        // cannot be interrupted by a grab.
        grabbable.handType = HandType.none;

        // Set the associated slot and mark it as occupied
        targetSlot = slot;
        isPieceInSlot = true;
        slot.IsOccupied = true;
        slot.InsetPieceIntoSlot(this);

        // Cancel any existing LeanTween animations on this object
        LeanTween.cancel(gameObject);

        // Animate the particle moving into the slot position (parent offset child GameObjects position)
        Quaternion targetRot = targetSlot.TransformOffset.rotation;

        // Check the arrow rotation and flip 180 degrees if it doesn't match the desired rotation
        if (pieceType == FeynmanPieceTypes.SmallArrows)
        {
            
            // A negative dot product means the arrow points away from the slot's forward
            // direction, so the target is turned 180°. Whether it faces the squiggle is recorded
            // for challenge checking.
            Vector3 slotDirection = targetSlot.TransformOffset.forward; // Get the local forward direction of the target slot

            // Check if the particle's forward direction matches the slot's forward direction
            if (Vector3.Dot(transform.forward.normalized, slotDirection.normalized) < 0f)
            {
                // If not aligned, flip the particle 180 degrees
                targetRot = targetRot * Quaternion.Euler(0f, 180f, 0f);
                arrowIsFacingSquiggle = false;
            }
            else
            {
                arrowIsFacingSquiggle = true;
            }
        }



        // Only the move tween has a completion callback, and it uses the same duration as the
        // rotation, so parenting happens after both finish.
        LeanTween.move(gameObject, targetSlot.TransformOffset.position, lerpDuration).setEase(easeType).setOnComplete(OnSnapComplete);
        LeanTween.rotate(gameObject, targetRot.eulerAngles, lerpDuration).setEase(easeType);
    }

    public void RemoveParticleFromSlotNetworked()
    {
        photonView.SendTelegram("RemovePieceFromSlot", Photon.Pun.RpcTarget.AllBuffered); // Remove the piece from its slot on all clients
    }

    /// <summary>
    /// Runs on every client. targetSlot must be set here, or the unlock throws.
    /// </summary>
    private void RemovePieceFromSlot()
    {
        isPieceInSlot = false;
            targetSlot.UnlockSlot();
            targetSlot.RemoveParticleFromSlot();
            targetSlot = null;
    }

    // Called when the snapping animation is complete
    private void OnSnapComplete()
    {
        // Parent the object under the target slot after snapping
        transform.parent = targetSlot.TransformOffset;



        grabbable.handType = HandType.both;
       
        // Parenting happens before the event so listeners see the piece already under the slot.
        targetSlot.OnAddPieceToSlot?.Invoke(targetSlot, this);
    }
    #endregion


    public void LazyRegister()
    {
        // This will be called once when everything is initialized and ready. Register functions here
        Telegram.Register("RemovePieceFromSlot", photonView, (System.Action)RemovePieceFromSlot);
    }
}
