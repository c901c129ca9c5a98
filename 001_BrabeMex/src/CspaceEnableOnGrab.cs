using UnityEngine;
using CreatorSpace;

/// <summary>
/// Helper class that enables an object which automatically disables between each grab.
/// </summary>
public class CspaceEnableOnGrab : MonoBehaviour
{
    [Header("Wireframe Visibility")]
    [SerializeField]
    private GameObject objectToEnable; // The object to enable on grab
    [SerializeField, Min(0)]
    private float closeDelay = 5f; // Delay before the object gets hidden
    [SerializeField]
    private bool originalCreatorOnly = false; // If we only want the canvas to appear for the original creator

    private float timer; // Inner timer which counts down to hide the object
    private bool timerPaused; // Whether the timer is paused
    private bool open; // If the object is open

    // Cached selection bubble reference for safe unsubscription
    private CreatorSpace.SelectionBubble _bubbleCache;

    /// <summary>
    /// Readout for time remaining before this thing closes
    /// </summary>
    public float TimeRemaining => Mathf.Max(0, timer);


    /// <summary>
    /// Time required to close this frame.
    /// </summary>
    public float CloseDelay => Mathf.Max(0, closeDelay);


    /// <summary>
    /// Current timer progress in [0, 1]. 
    /// </summary>
    public float NormalizedTimeRemaining
    {
        get
        {
            // This returns 0 when closed, when the timer has expired, or when closeDelay is zero,
            // which avoids dividing by zero.
            if (!open || timer <= 0f || closeDelay <= Mathf.Epsilon)
                return 0f;

            // Example: with timer 2.5 and closeDelay 5, the result is 0.5.
            return Mathf.Clamp01(timer / closeDelay);
        }
    }


    /// <summary>
    /// If the timer is currently paused.
    /// </summary>
    public bool IsTimerPaused => timerPaused;

    /// <summary>
    /// If the canvas is currently open.
    /// </summary>
    public bool IsOpen => open;

    /// <summary>
    /// Validate inspector button
    /// </summary>
    private void OnValidate()
    {
        closeDelay = Mathf.Max(0, closeDelay);
    }

    /// <summary>
    /// Init
    /// </summary>
    private void Start()
    { 
        // The initial open state follows the target's activeSelf, so an object that starts active
        // counts down once a timer is set.
        open = objectToEnable != null && objectToEnable.activeSelf;

        // Invoke when there is a bubble
        SelectionBubble.OnBubbleReady(gameObject, (bubble) =>
        {
            _bubbleCache = bubble;

            bubble.GrabbedEvent += OnGrabMethod;
            bubble.UngrabbedEvent += OnUnGrabMethod;
            bubble.PhotonNotMineEvent += Close;

            // Handle initial grab state
            if (bubble.IsDistanceGrabbed() || bubble.IsAutoHandGrabbed())
            {
                // If the object is already held when the bubble becomes ready, the grab is handled
                // immediately, since no grab event will come.
                OnGrabMethod(bubble);
            }
        });
    }

    /// <summary>
    /// Cleanup to prevent memory leaks
    /// </summary>
    private void OnDestroy()
    {
        // Unsubscribing is only possible after the bubble callback has run and cached the bubble.
        if (_bubbleCache == null) return;
        _bubbleCache.GrabbedEvent -= OnGrabMethod;
        _bubbleCache.UngrabbedEvent -= OnUnGrabMethod;
        _bubbleCache.PhotonNotMineEvent -= Close;
    }


    #region INTERNAL FUNCTIONS
    // Methods to respond to the bubble being grabbed/ungrabbed

    /// <summary>
    /// Method to call when the object is grabbed. Pauses and resets timer.
    /// </summary>
    private void OnGrabMethod(CreatorSpace.SelectionBubble bubble)
    { 
        if (!IsCreatorCheck()) return;

        // The timer is paused before it is reset, so Update cannot count it down in between.
        PauseTimer();
        ResetTimer();
    }


    /// <summary>
    /// Method to call when the object is ungrabbed. Resumes timer.
    /// </summary>
    private void OnUnGrabMethod(CreatorSpace.SelectionBubble bubble)
    { 
        if (!IsCreatorCheck()) return;

        ResumeTimer();
    }


    /// <summary>
    /// Method to make sure the canvas is only being grabbed by the original creator
    /// </summary>
    private bool IsCreatorCheck()
    {
        if (originalCreatorOnly)
        {
            if (_bubbleCache == null || !_bubbleCache.IsOriginalCreator()) return false;
        }
        return true;
    }


    /// <summary>
    /// Method to determine if the local player has ownership of the object.
    /// </summary>
    private bool HasLocalOwnership()
    {
        // Without a bubble, the local player is treated as the owner.
        if (_bubbleCache == null) return true;
        return _bubbleCache.HasOwnership();
    }
    #endregion




    #region PUBLIC FUNCTIONS
    // Methods for controlling the timer:

    /// <summary>
    /// Pause the frame timer so it does not hide the frame.
    /// </summary>
    public virtual void PauseTimer()
    {
        // Creator space override
        if (!IsCreatorCheck() || !HasLocalOwnership()) return; 

        timerPaused = true;
    }


    /// <summary>
    /// Resume the frame timer so it count down to hide the frame.
    /// </summary>
    public virtual void ResumeTimer()
    {
        // Creator space override
        if (!IsCreatorCheck() || !HasLocalOwnership()) return; 

        timerPaused = false;
    }


    /// <summary>
    /// Resets the timer back to the timer length.
    /// </summary>
    public virtual void ResetTimer()
    {
        // Creator space override
        if (!IsCreatorCheck() || !HasLocalOwnership()) return; 

        timer = closeDelay;
        // A reset also reopens the object, so each grab shows it again.
        Open();
    }


    /// <summary>
    /// Open the object.
    /// </summary>
    private void Open()
    {
        open = true;
        if (objectToEnable != null) objectToEnable.SetActive(true);
    }


    /// <summary>
    /// Close the object.
    /// </summary>
    private void Close(CreatorSpace.SelectionBubble bubble)
    {
        // Close ignores its bubble argument and clears all state, so a later grab starts from a
        // clean reset.
        timer = 0f;
        timerPaused = false;
        open = false;
        if (objectToEnable != null) objectToEnable.SetActive(false);
    }
    #endregion



    #region UPDATE
    /// <summary>
    /// Count down to close for the timer.
    /// </summary>
    private void Update()
    {
        // Creator space override
        if (!IsCreatorCheck() || !HasLocalOwnership()) return;

        // Remote owners and non-creators never count down locally, and they close only through
        // PhotonNotMineEvent.
        if (timerPaused) return;

        if (timer > 0)
        { 
            timer = Mathf.Max(0, timer - Time.deltaTime); 
        }

        // The object closes once the timer reaches zero, which includes an object that was open
        // from the start with the timer at 0.
        if (timer <= 0 && open)
        {
            Close(null);
        }

    }
    #endregion
}
