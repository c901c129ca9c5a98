using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;
using TelegramSystem;

/// <summary>
/// One board. The manager polls it on a timer to find the nearest held piece, highlights a free
/// slot that accepts it, and snaps the piece in when it is released.
/// </summary>
public class FeynmanDiagram : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private FeynmanSlot[] slots; // All normal slots
    [SerializeField] private Vector3 boxSize = new Vector3(1f, 1f, 1f); // Box size for detection
    [SerializeField] private Vector3 boxOffset = Vector3.zero; // Offset from the current position

    [Header("Audio and Extras")]
    [SerializeField] private AudioSource pieceSnapAudio; // Audio played when a particle is snapped into place
    [SerializeField] private ParticleSystem highlightParticle;
    [SerializeField] private FeynmanSlot middleBoardSlot;

    private FeynmanSlot closestSlot;
    private FeynmanPiece closestPiece;
    private Transform closestPieceTransform;
    private ParticlePointsActivity pointsActivity;

    public bool isClaimed;
    public bool isStarted;

    // Start is called before the first frame update
    void Start()
    {
        pointsActivity = GetComponent<ParticlePointsActivity>();
    }

    // Play the snap audio with a random speed
    private void PlayPieceSnapAudioWithRandomPitch()
    {
        // Define the range for pitch variation
        float randomPitch = Random.Range(0.7f, 1.0f);

        // Set the sound's pitch to the random value
        pieceSnapAudio.pitch = randomPitch;

        // Play the sound
        pieceSnapAudio.Play();
    }

   

    /// <summary>
    /// Does nothing until isStarted is set. The detection box is axis-aligned, so it ignores the
    /// board's rotation, although the gizmo draws it rotated.
    /// </summary>
    public void UpdateProximity()
    {
        if (isStarted)
        {
            // Perform the overlap check
            Collider[] colliders = Physics.OverlapBox(transform.position + boxOffset, boxSize / 2, Quaternion.identity); // this checks the colliders that are in the game

            // Find the closest piece transform
            Transform newClosestPieceTransform = FindClosestPiece(colliders); // finds the closest particle from the pool of particles in the game 


            if (newClosestPieceTransform != null)
            {
                if (newClosestPieceTransform != closestPieceTransform)
                {
                    closestPieceTransform = newClosestPieceTransform; // if it isn't the same as the previous closest piece
                }
                // Highlight the closest slot
                HighlightClosestSlot(newClosestPieceTransform.position); // highlights the closest particle 
            }
            else
            {
                // If no closest piece, disable highlights
                if (closestPiece)
                {
                    closestPiece.ReleaseEvent -= PieceReleasedInsideZone;
                    closestSlot = null;
                    closestPieceTransform = null;
                    closestPiece = null;
                    DisableHighlight();
                }
            }
        }
    }

    /// <summary>
    /// Skips untagged colliders, non-piece objects, pieces nobody holds, and pieces already in a
    /// slot. Distances are squared, which is enough for ordering and avoids a square root.
    /// </summary>
    private Transform FindClosestPiece(Collider[] colliders)
    {
        Transform closestPieceTransform = null;
        float closestDistance = float.MaxValue;
        FeynmanPiece closestPiece = null;
        foreach (var collider in colliders)
        {
            if (collider.gameObject.IsTaggedAs("Snappable")) //  Check to see if the gameobject has the "Snappable" tag
            {   
                FeynmanPiece particle = collider.GetComponent<FeynmanPiece>(); // Get the feynman particle script (or this could return null if this isn't a feynman particle)
                if (particle == null || !particle.isHeld || particle.isPieceInSlot) continue; // If this particle is null, or it is not being held (only want to snap it when the player is holding it, i.e. when they let go) or the particle is already in a slot, skip it 
                // Measured from the board's origin, not from the offset box centre.
                float distance = (collider.transform.position - transform.position).sqrMagnitude; // this calcualtes the distance form the centre of the particlesTray gameobject to the collider in the for loop
                if (distance < closestDistance) // Find the closest piece from this pool of colliders from this for loop
                {
                    closestDistance = distance;
                    closestPieceTransform = collider.transform; // Giv the closest part the colliders transform stores what the closest particles transform is  
                    closestPiece = particle; // This chosen particle gameoject is also temporarily stored as the closest particle
                    
                }
            }
        }

        // Set the closest piece (and its releaseEvent), so when the player releases it, the particle snaps into the proximity
        if (closestPiece != null)
        {
            if (this.closestPiece != null && this.closestPiece != closestPiece)
            {
                this.closestPiece.ReleaseEvent -= PieceReleasedInsideZone;
            }
            this.closestPiece = closestPiece;
            // Subscribes only when the delegate is empty. Repeated polls then never stack
            // duplicate handlers, but a piece already subscribed elsewhere is not hooked here.
            if (this.closestPiece.ReleaseEvent == null)
            {
                this.closestPiece.ReleaseEvent += PieceReleasedInsideZone;
            }
        }
        return closestPieceTransform;
    }

    // Highlight the closest slot to the given position
    private void HighlightClosestSlot(Vector3 particlePosition)
    {
        float closestSlotDistance = Mathf.Infinity;
        FeynmanSlot newClosestSlot = null;

        // Uses closestPiece rather than the position argument. Both refer to the piece picked in
        // the same poll.
        Vector3 targetPos = closestPiece.transform.position; // Conatins the current piece that the player is holding, but has not released (closestPiece is set by the collider in the other function)


        // Get the closest slot (which isnt occupied) to theis targetPos, and set it
        foreach (var slot in slots) // Iterate through all the slots of the diagram
        {
            // Player can only snap if the slot is not occupied AND the piece ISA correct collider
            if (!slot.IsOccupied && SlotAcceptsPiece(slot, closestPiece.pieceType)) 
            {
                float distance = (slot.transform.position - targetPos).sqrMagnitude;
                if (distance < closestSlotDistance)
                {
                    closestSlotDistance = distance;
                    newClosestSlot = slot;
                }
            }
        }

        // Highlight the closest slot
        foreach (var slot in slots) // Iterates through all of the different slots
        {
            // Only one highlight particle system exists per board, so it is moved to the chosen
            // slot. If no slot qualifies, the previous highlight keeps playing.
            if (slot == newClosestSlot) 
            {
                slot.Highlight(highlightParticle);
                break;
            }
            
        }


        // Set the global closest slot for future reference
        closestSlot = newClosestSlot;
    }

    // If piece let go inside zone, snap to closest slot
    private void PieceReleasedInsideZone()
    {
        // Check to see that the closest slot is null or not
        if (closestSlot)
        {
            // First, insert the particle into the slot on the other clients
            InsertParticleIntoSlotNetworked(closestPiece.gameObject.GetPhotonView().ViewID, closestSlot.gameObject.GetPhotonView().ViewID);

            // Then insert it on this client
            InsertParticleIntoSlotLocal();     
        }
        else
        {
            Debug.LogError("Couldn't snap particle into tray. CLOSEST SLOT NULL!");
        }
    }

    private void InsertParticleIntoSlotNetworked(int closestParticleViewID, int closestSlotViewID)
    {
        photonView.SendTelegram("InsertPieceIntoSlot", Photon.Pun.RpcTarget.OthersBuffered, closestParticleViewID, closestSlotViewID);
    }

    private void InsertParticleIntoSlotLocal()
    {
        // Unsubscribes before snapping so a later release of this piece cannot snap it again.
        closestPiece.ReleaseEvent -= PieceReleasedInsideZone;
        closestPiece.SnapToSlot(closestSlot);
        LabReport.Instance.AddWithTimeStamp("Placed a Feynman Diagram piece of type: " + closestPiece.pieceType.ToString()); // Adding Feynman diagram peice placement to the lab report
 
        PlayPieceSnapAudioWithRandomPitch();
        DisableHighlight();  
    }

    // Snap the given piece into the given slot
    private void InsertPieceIntoSlot(int closestParticleViewID, int closestSlotViewID)
    {
        // If either view ID no longer resolves to a live object on this client, the message is skipped.
        PhotonView particleView = PhotonView.Find(closestParticleViewID);
        PhotonView slotView = PhotonView.Find(closestSlotViewID);
        if (particleView == null || slotView == null) return;
        FeynmanPiece closestParticle = particleView.GetComponent<FeynmanPiece>();
        FeynmanSlot closestSlot = slotView.GetComponent<FeynmanSlot>();

        closestParticle.SnapToSlot(closestSlot);

        PlayPieceSnapAudioWithRandomPitch();
    }



    // Disable highlight effect for the closest slot
    private void DisableHighlight()
    {
        if (highlightParticle.isPlaying)
        {
            highlightParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    // Check if a slot accepts a piece
    private bool SlotAcceptsPiece(FeynmanSlot slot, FeynmanPieceTypes pieceType)
    {
        // An empty acceptedPieceTypes array means the slot accepts nothing.
        foreach (FeynmanPieceTypes acceptedType in slot.acceptedPieceTypes)
        {
            if (acceptedType == pieceType)
                return true;
        }
        return false;
    }

    // Deletes all placed pieces from the diagram
    public void DestroyAllPlacedPieces()
    {
        // List to store pieces to be destroyed
        System.Collections.Generic.List<FeynmanPiece> slotsToDestroy = new System.Collections.Generic.List<FeynmanPiece>();

        // Iterate through all slots and collect occupied ones
        foreach (FeynmanSlot slot in slots)
        {
            // Pieces are collected first and destroyed after the loop, so slot state is cleared
            // through the removal message before the objects disappear.
            if (slot.IsOccupied && slot.placedPiece != null)
            {
                FeynmanPiece placedPiece = slot.placedPiece;

                if (placedPiece.grabbable)
                {
                    // Hands are released first so no hand keeps holding a networked object that is
                    // about to be destroyed.
                    placedPiece.grabbable.ForceHandsRelease();
                }

                slotsToDestroy.Add(placedPiece);

                slot.placedPiece.RemoveParticleFromSlotNetworked();
            }
        }

        foreach (FeynmanPiece pieceToDestroy in slotsToDestroy)
        {
            PhotonNetwork.Destroy(pieceToDestroy.gameObject);
        }
    }


    // Debugging: Draw the box in the Scene view
    private void OnDrawGizmosSelected()
    {
        // Display the detection box when selected
        Gizmos.color = Color.black;

        // Set the gizmo's transformation matrix to include the offset
        Gizmos.matrix = Matrix4x4.TRS(transform.position + boxOffset, transform.rotation, Vector3.one);

        // Draw the box with position, size, and an optional offset applied
        Gizmos.DrawWireCube(Vector3.zero, boxSize);
    }

    /// <summary>
    /// Maps the message name to the handler. The name must match the string used in SendTelegram
    /// exactly.
    /// </summary>
    public void LazyRegister()
    {
        // This will be called once when everything is initialized and ready. Register functions here
        Telegram.Register("InsertPieceIntoSlot", photonView, (System.Action<int, int>)InsertPieceIntoSlot);
    }
}
