using UnityEngine;

/// <summary>
/// Holds a slot's occupancy and lock state. The lock covers the time between a snap starting and a
/// removal, so two pieces cannot claim the same slot.
/// </summary>
public class FeynmanSlot : MonoBehaviour
{
    public ModifySlotDelegate OnRemovePieceFromSlot;

    public ModifySlotDelegate OnAddPieceToSlot;

    public delegate void ModifySlotDelegate(FeynmanSlot slot, FeynmanPiece piece);

    public FeynmanPieceTypes[] acceptedPieceTypes; // Types of pieces this slot accepts

    [SerializeField] private Transform offsetChild;
    public Transform TransformOffset { get { return offsetChild; } }

    public bool IsOccupied { get; set; } // Whether the slot is occupied or not

    private bool isLockingInProgress = false; // prevents race conditions for trying to allocate this slot to multiple particles

    public FeynmanPiece placedPiece { get; set; } // Piece that was placed.
    /// <summary>
    /// True while a snap is in progress or while a piece sits in the slot.
    /// </summary>
    public bool IsSlotLocked { get { return isLockingInProgress || IsOccupied; } }

    // Mark the slot as dirty, so a different piece cannot choose this slot
    public void LockSlot()
    {
        isLockingInProgress = true;
    }

    // Mark the slot as available, so another piece can use it
    public void UnlockSlot()
    {
        isLockingInProgress = false;
    }

    // Add the state of this slot as occupied by the following feynman piece 
    public void InsetPieceIntoSlot(FeynmanPiece piece)
    {
        IsOccupied = true;
        placedPiece = piece;
    }

    // Remove the feynman piece, and indicate it is no longer occupied
    public void RemoveParticleFromSlot()
    {
        // The guard makes a repeated removal a no-op, so the removal event fires once per placed
        // piece.
        if (IsOccupied)
        {
            IsOccupied = false;
            OnRemovePieceFromSlot?.Invoke(this, placedPiece);
            placedPiece = null;
        }
    }

    // Moves the passed particle system to this slot and plays it
    public void Highlight(ParticleSystem particleSystem)
    {
        particleSystem.transform.position = transform.position;

        // A system that is already playing is only moved, so polling every 0.1 s does not restart
        // the effect.
        if (!particleSystem.isPlaying)
        {
            particleSystem.Clear();
            particleSystem.Play();
        }
    }
}
