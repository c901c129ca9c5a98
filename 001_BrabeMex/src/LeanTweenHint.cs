/*
 * Animates a three-part hint (circle, connecting line and text window) open and closed with
 * LeanTween. It is driven by editor buttons, public queue calls or, optionally, the local player
 * entering and leaving a trigger. Requests only set queue flags; Update turns them into OpenUI or
 * CloseUI once the opposite animation has finished, so an open and a close never start over each
 * other. Each animation plays a sound, schedules staggered scale tweens and then a delayed call
 * that updates the state flags.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class LeanTweenHint : MonoBehaviour
{
    [SerializeField] private bool isActivatedByTrigger = false;
    [ShowIf(nameof(isActivatedByTrigger))]
    [SerializeField] private TriggerDelegateObject playerTrigger;
    /// <summary>
    /// The local player's body, found in Start, so that only that body's collider opens or closes
    /// the hint.
    /// </summary>
    private GameObject ahPlayerGameObject;

    // UI ELEMENTS
    [Header("UI Elements")]
    [SerializeField] private GameObject circle;
    [SerializeField] private GameObject line;
    [SerializeField] private GameObject textWindow;

    // LEAN TWEEN PARAMETERS
    [Header("LeanTween Params")]
    [Range(0.1f, 2f)][SerializeField] private float circleTotalTime = 0.5f;
    [Range(0.1f, 2f)][SerializeField] private float lineDelayX = 0.3f;
    [Range(0.1f, 2f)][SerializeField] private float lineDelayY = 0.3f;
    [Range(0.1f, 2f)][SerializeField] private float lineTotalTimeX = 0.6f;
    [Range(0.1f, 2f)][SerializeField] private float lineTotalTimeY = 0.6f;
    [Range(0.1f, 2f)][SerializeField] private float textBackgroundDelayY = 0.1F;
    [Range(0.1f, 2f)][SerializeField] private float textBackgroundDelayX = 0.1F;
    [Range(0.1f, 2f)][SerializeField] private float textBackgroundTotalTimeY = 1f;
    [Range(0.1f, 2f)][SerializeField] private float textBackgroundTotalTimeX = 1f;

    // LEAN TWEEN TYPES
    [Header("LeanTween Types")]
    [SerializeField] private LeanTweenType circleLeanTweenType;
    [SerializeField] private LeanTweenType lineLeanTweenTypeX, lineLeanTweenTypeY;
    [SerializeField] private LeanTweenType textBackgroundLeanTweenTypeY, textBackgroundLeanTweenTypeX;

    // TARGET SCALES
    [Header("Target Scales")]
    [SerializeField] private Vector3 circleTargetScale = new Vector3(2.95f, 2.95f, 2.95f);
    [SerializeField] private Vector3 lineTargetScaleX = new Vector3(2.95f, 0.01f, 2.64f);
    [SerializeField] private Vector3 lineTargetScaleY = new Vector3(2.95f, 2.71f, 2.64f);
    [SerializeField] private Vector3 windowTargetScaleY = new Vector3(0.01f, 2.44f, 2.44f);
    [SerializeField] private Vector3 windowTargetScaleX = new Vector3(2.44f, 2.44f, 2.44f);

    // AUDIO
    [Header("Audio")]
    [SerializeField] private float openSoundDelay, closeSoundDelay;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip uiOpen, uiClose;

    // INTERNAL BOOLS
    private bool isOpening = false, isClosing = false, isClosed = false;
    [HideInInspector] public bool isOpen = false;
    private bool isQueueingOpen = false, isQueueingClose = false;

    // EDITOR BUTTONS
    [Button("Open")]
    private void Open()
    {
        QueueOpenUI();
    }

    [Button("Close")]
    private void Close()
    {
        QueueCloseUI();
    }

    [Button("Reset")]
    private void ResetB()
    {
        ResetUI();
    }

    private void Start()
    {
        // All parts start at zero scale; with a trigger the parts are also deactivated until
        // OpenUI reactivates them.
        ResetUI();
        if (isActivatedByTrigger == true)
        {
            playerTrigger.OnTriggerEnterEvent += CheckPlayerEnter;
            playerTrigger.OnTriggerExitEvent += CheckPlayerExit;

            // LocalPlayerManager's instance and player must already exist when Start runs.
            ahPlayerGameObject = LocalPlayerManager.GetInstance.aHPlayer.gameObject;

            HideUI();
        }
    }

    private void Update()
    {
        // Open wins when both are queued. A queued request waits while the opposite animation
        // runs: a close queued mid-open runs on the first frame after FinishOpen.
        if(isQueueingOpen == true && isClosing == false)
        { 
            OpenUI(); 
            isQueueingOpen = false; 
        }
        else if(isQueueingClose == true && isOpening == false)
        { 
            CloseUI(); 
            isQueueingClose = false; 
        }
    }

    private void CheckPlayerEnter(Collider other)
    {
        if (isOpen == false && other.gameObject == ahPlayerGameObject)
        {
            QueueOpenUI();
        }
    }

    private void CheckPlayerExit(Collider other)
    {
        // Only the local player's exit queues a close, and only if the hint is not already closed.
        if (isClosed == false && other.gameObject == ahPlayerGameObject)
        {
            QueueCloseUI();
        }
    }

    private void ResetUI()
    {
        circle.transform.localScale = Vector3.zero;
        line.transform.localScale = Vector3.zero;
        textWindow.transform.localScale = Vector3.zero;
    }

    public void QueueOpenUI()
    {
        if (isOpen == false && isOpening == false) // QUEUE OPEN ONLY IF NOT ALREADY OPEN OR OPENING
        {
            isQueueingOpen = true;
        }
    }

    private void OpenUI()
    {
        // Objects are reactivated first, since a trigger-driven hint was deactivated by HideUI.
        isClosed = false;
        isOpening = true;

        circle.SetActive(true);
        line.SetActive(true);
        textWindow.SetActive(true);

        Debug.LogError("OPEN UI");

        LeanTween.delayedCall(openSoundDelay, () => { audioSource.PlayOneShot(uiOpen); });
        LeanTween.scale(circle, circleTargetScale, circleTotalTime).setEase(circleLeanTweenType);
        LeanTween.delayedCall(lineDelayX, () => { LeanTween.scale(line, lineTargetScaleX, lineTotalTimeX).setEase(lineLeanTweenTypeX); });
        LeanTween.delayedCall(lineDelayY, () => { LeanTween.scale(line, lineTargetScaleY, lineTotalTimeY).setEase(lineLeanTweenTypeY); });
        LeanTween.delayedCall(textBackgroundDelayY, () => { LeanTween.scale(textWindow, windowTargetScaleY, textBackgroundTotalTimeY ).setEase(textBackgroundLeanTweenTypeY); });
        LeanTween.delayedCall(textBackgroundDelayX, () => { LeanTween.scale(textWindow, windowTargetScaleX, textBackgroundTotalTimeX).setEase(textBackgroundLeanTweenTypeX); });
        // With the defaults, opening is marked finished at 0.1 + 1 + 0.3 = 1.4 s, after the
        // window's x tween ends at 1.1 s.
        LeanTween.delayedCall(textBackgroundDelayX + textBackgroundTotalTimeX + 0.3F, () => { FinishOpen(); });
    }

    private void FinishOpen()
    {
        isOpening = false;
        isOpen = true;
    }

    public void QueueCloseUI()
    {
        if (isClosed == false && isClosing == false) // QUEUE CLOSE ONLY IF NOT ALREADY CLOSED OR CLOSING
        {
            isQueueingClose = true;
        }
    }

    private void CloseUI()
    {
        // isOpen clears at once, so CheckPlayerEnter can queue a reopen right away; Update holds
        // it until FinishClose.
        isOpen = false;
        isClosing = true;

        // Closing shrinks every part to zero but leaves them active. The line uses only its x
        // delay, duration and ease. The window uses its y delay with the x duration and ease.
        LeanTween.delayedCall(closeSoundDelay, () => { audioSource.PlayOneShot(uiClose); });
        LeanTween.scale(circle, Vector3.zero, circleTotalTime).setEase(circleLeanTweenType);
        LeanTween.delayedCall(lineDelayX, () => { LeanTween.scale(line, Vector3.zero, lineTotalTimeX).setEase(lineLeanTweenTypeX); });
        LeanTween.delayedCall(textBackgroundDelayY, () => { LeanTween.scale(textWindow, Vector3.zero, textBackgroundTotalTimeX).setEase(textBackgroundLeanTweenTypeX); });
        // With the defaults, closing is marked finished at 0.1 + 1 + 0.3 = 1.4 s.
        LeanTween.delayedCall(textBackgroundDelayY + textBackgroundTotalTimeX + 0.3F, () => { FinishClose(); });
    }

    private void FinishClose()
    {
        isClosing = false;
        isClosed = true;
    }

    private void HideUI()
    {
        // Deactivates the parts without setting isClosed, so the first trigger exit still queues a
        // close animation.
        isOpen = false;
        circle.SetActive(false);
        line.SetActive(false);
        textWindow.SetActive(false);
    }
}
