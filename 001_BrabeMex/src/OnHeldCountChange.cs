/*
 * Turns Autohand grab and release callbacks into UnityEvents keyed on how many hands now hold the
 * Grabbable. previousHeldCount tracks the count from the last callback. This lets the first grab
 * and the final release be told apart from one hand changing while another keeps hold. Listeners
 * are added in OnEnable and removed in OnDisable.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using static Autohand.Hand;

[RequireComponent(typeof(Grabbable))]
public class OnHeldCountChange : MonoBehaviour
{
    private Grabbable grabbable;
    public UnityEvent onAnyChange;
    public UnityEvent onHeldCountZero;
    public UnityEvent onHeldCountOne;
    public UnityEvent onHeldCountTwo;
    public UnityEvent onFullRelease;
    public UnityEvent onGrabbed;


    private int previousHeldCount;
    void Awake()
    {
        grabbable = GetComponent<Grabbable>();
    }


    void OnEnable() {
        grabbable.OnReleaseEvent += this.OnRelease;
        grabbable.OnGrabEvent += this.OnGrab;
    }

    void OnDisable() {
        grabbable.OnReleaseEvent -= this.OnRelease;
        grabbable.OnGrabEvent -= this.OnGrab;
    }

    /// <summary>
    /// Starting from zero hands, the first grab raises onHeldCountOne, onGrabbed and onAnyChange. A
    /// second hand then raises only onHeldCountTwo and onAnyChange, because previousHeldCount is
    /// already 1.
    /// </summary>
    private void OnGrab(Hand hand, Grabbable grabbable) {
        int heldCount = grabbable.HeldCount(true, true, true);

        if (heldCount == 1) {
            this.onHeldCountOne?.Invoke();
        }

        if (heldCount == 2) {
            this.onHeldCountTwo?.Invoke();
        }

        if (previousHeldCount == 0) {
            this.onGrabbed?.Invoke();
        }

        this.onAnyChange?.Invoke();
        this.previousHeldCount = heldCount;
    }

    /// <summary>
    /// Letting go of one of two hands raises onHeldCountOne. Letting go of the last hand raises
    /// onHeldCountZero and, since the previous count was above zero, onFullRelease. Each release
    /// also raises onAnyChange.
    /// </summary>
    private void OnRelease(Hand hand, Grabbable grabbable) {
        int heldCount = grabbable.HeldCount(true, true, true);

        if (heldCount == 0) {
            this.onHeldCountZero?.Invoke();

            if (previousHeldCount > 0) {
                this.onFullRelease?.Invoke();
            }
        }

        if (heldCount == 1) {
            this.onHeldCountOne?.Invoke();
        }

        this.onAnyChange?.Invoke();
        this.previousHeldCount = heldCount;
    }
}
