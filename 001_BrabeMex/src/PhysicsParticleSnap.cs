/*
 * Snaps a particle into a tray slot, spins it there, and frees the slot when it is grabbed again.
 * PhysicsParticle.Start adds this component and calls Initialize, which hooks the grab and release
 * listeners. SnapToSlot locks and occupies the slot, forces hands off, and blocks grabbing while
 * tweening to the slot. When the tween completes, both hands are re-enabled and position plus X
 * and Z rotation are frozen while FixedUpdate spins the object. Grabbing a slotted particle sends
 * "RemoveParticleFromSlot" to all clients, which stops the spin and unlocks the slot.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class PhysicsParticleSnap : MonoBehaviourPun, ILazyTelegram
{
    public PhysicsParticle particle { get; set; }

    public delegate void OnReleaseEvent();
    /// <summary>
    /// Invoked only when the last holding hand lets go.
    /// </summary>
    public OnReleaseEvent ReleaseEvent;

    private ParticleTraySlot targetSlot;

    #region SnapVars
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeOutBack;
    [SerializeField] private float lerpDuration = 0.5f;

    public bool isParticleInSlot;
    private bool isSpinnable;

    /// <summary>
    /// Spins around negative Z at 90 degrees per second, a full turn every 4 seconds.
    /// </summary>
    private Vector3 spinAxis = Vector3.back;
    private float spinSpeed = 90f;

    private Rigidbody rb;
    #endregion

    /// <summary>
    /// Needs Initialize to have cached the Grabbable.
    /// </summary>
    public bool isHeld { get { return grabbable.IsHeld(); } }

    private Autohand.Grabbable grabbable;

    public bool hasParticleAwardedPoints { get; set; }

    public void Initialize(PhysicsParticle particle)
    {
        grabbable = GetComponent<Autohand.Grabbable>();
        grabbable.onRelease.AddListener(OnRelease);
        grabbable.onGrab.AddListener(OnGrab);

        this.particle = particle;
        rb = GetComponent<Rigidbody>();
    }

    public void SnapToSlot(bool correct, ParticleTraySlot slot)
    {
        if (slot == null)
        {
            Debug.LogWarning(name + ": Tried to snap to null slot.");
            return;
        }
        // Only the lock is checked; a refused snap changes nothing.
        if (slot.IsSlotLocked)
        {
            Debug.LogWarning(name + ": Tried to snap to locked or occupied slot " + slot.name);
            return;
        }

        slot.LockSlot();

        grabbable.ForceHandsRelease();

        // No hand type can grab the particle while it tweens into the slot.
        grabbable.handType = Autohand.HandType.none;

        targetSlot = slot;

        isParticleInSlot = true;
        slot.IsOccupied = true;
        slot.PlaceParticleInSlot(correct, particle);

        // Cancels earlier tweens on this object so a new snap does not fight an unfinished one.
        LeanTween.cancel(gameObject);
        LeanTween.move(gameObject, slot.transform.position, lerpDuration)
            .setEase(easeType)
            .setOnComplete(OnSnapComplete);
        // The rotation tween has the same duration but no callback; the move tween's completion
        // ends the snap.
        LeanTween.rotate(gameObject, slot.transform.eulerAngles, lerpDuration);
    }

    private void OnSnapComplete()
    {
        grabbable.handType = Autohand.HandType.both;
        ActivateSpinMode(true);
    }

    private void OnGrab(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        if(isParticleInSlot)
        {
            RemoveParticleFromSlotNetworked();
        }
    }

    private void OnRelease(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        if (grabbable.HeldCount() == 0)
        {
            ReleaseEvent?.Invoke();
        }
    }

    #region Slot
    private void RemoveParticleFromSlotNetworked()
    {
        photonView.SendTelegram("RemoveParticleFromSlot", RpcTarget.AllBuffered);
    }

    private void RemoveParticleFromSlot()
    {
        ActivateSpinMode(false);

        // This runs on every client; targetSlot is null where this client's snap was refused
        // (the slot was locked or taken) or the slot was already freed, so there is none to free.
        isParticleInSlot = false;
        if (targetSlot != null)
        {
            targetSlot.UnlockSlot();
            targetSlot.RemoveParticleFromSlot();
        }

        targetSlot = null;
    }
    #endregion

    #region SpinCycle
    private void ActivateSpinMode(bool shouldSpin)
    {
        if (shouldSpin)
        {
            // Physics keeps only Y rotation free and position fixed, while FixedUpdate turns the
            // transform directly.
            rb.constraints = RigidbodyConstraints.FreezeRotationZ 
                | RigidbodyConstraints.FreezeRotationX
                | RigidbodyConstraints.FreezePosition;
            isSpinnable = true;
        }
        else
        {
            // None lifts every constraint, so the particle moves freely again once out of the
            // slot.
            rb.constraints = RigidbodyConstraints.None;
            isSpinnable = false;
        }
    }

    private void FixedUpdate()
    {
        if (isSpinnable && rb != null)
        {
            // Rotate defaults to local space. With a 0.02 s fixed step this is 1.8 degrees per
            // step.
            transform.Rotate(spinAxis.normalized, spinSpeed * Time.fixedDeltaTime);
        }
    }
    #endregion

    public void LazyRegister()
    {
        // The name must match the string sent in RemoveParticleFromSlotNetworked.
        Telegram.Register("RemoveParticleFromSlot", photonView, new System.Action(RemoveParticleFromSlot));
    }
}
