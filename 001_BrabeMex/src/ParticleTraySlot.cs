/*
 * Tracks one tray slot's family, occupancy and placed particle, and switches its background from
 * white to colour for a correct placement. Removal restores the white background, clears
 * IsOccupied and notifies OnRemoveParticleFromSlot subscribers with the slot and the particle that
 * left.
 */
using UnityEngine;

public class ParticleTraySlot : MonoBehaviour
{
    public delegate void RemoveParticleFromSlotDelegate(ParticleTraySlot slot, PhysicsParticle particle);
    public RemoveParticleFromSlotDelegate OnRemoveParticleFromSlot;


    [SerializeField] private ParticleFamily correctFamily;
    [SerializeField] private GameObject whiteBackground;
    [SerializeField] private GameObject colorBackground;

    private PhysicsParticle placedParticle;
    private bool cachedHighlightState;
    private bool isLockingInProgress = false;


    public ParticleFamily CorrectFamily => correctFamily;
    public bool IsOccupied { get; set; } = false;
    public bool IsSlotLocked => isLockingInProgress || IsOccupied;

    public void LockSlot()
    {
        isLockingInProgress = true;
    }

    public void UnlockSlot()
    {
        isLockingInProgress = false;
    }

    private void Start()
    {
        whiteBackground.SetActive(true);
        colorBackground.SetActive(false);
    }

    /// <summary>
    /// An incorrect placement leaves the background white, and IsOccupied is not changed here.
    /// </summary>
    public void PlaceParticleInSlot(bool correct, PhysicsParticle incomingParticle)
    {
        if (correct)
        {
            PlayCorrectFeedback();
        }
        else
        {
            PlayIncorrectFeedback();
        }

        placedParticle = incomingParticle;
    }

    private void PlayCorrectFeedback()
    {
        whiteBackground.SetActive(false);
        colorBackground.SetActive(true);
    }

    private void PlayIncorrectFeedback()
    {
    }

    public void RemoveParticleFromSlot()
    {
        if(IsOccupied)
        {
            whiteBackground.SetActive(true);
            colorBackground.SetActive(false);
            IsOccupied = false;
            // The callback runs before placedParticle is cleared, so subscribers still receive the
            // particle that left.
            OnRemoveParticleFromSlot?.Invoke(this, placedParticle);
            this.placedParticle = null;
        }
    }

    /// <summary>
    /// Moves the one shared effect to this slot. The effect is cleared and restarted only when it
    /// has stopped, so moving the highlight between slots keeps it running.
    /// </summary>
    public void Highlight(ParticleSystem particleSystem)
    {
        particleSystem.transform.position = transform.position;

        if(!particleSystem.isPlaying)
        {
            particleSystem.Clear();
            particleSystem.Play();
        }
    }
}
