/*
 * Animates a print pad's lid with LeanTween and reports a fingertip touch. Hands entering the hand
 * trigger queue an open, and the last hand leaving queues a close. Update starts a queued open
 * only when no close is running, and a queued close only when no open is running. Each move plays
 * its sound after a set delay and clears its in-progress flag 0.3 seconds after its tween time. A
 * fingertip entering the finger trigger plays a splat unless audio is already playing, and raises
 * OnFingerTouched only the first time.
 */
using System;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

public class WaxyPrintPad : MonoBehaviour
{
    #region Lid Open Serialized Fields
    [Header("LeanTween")]
    [SerializeField] private Vector3 lidTargetRotation = new Vector3(-122,0,0);
    #endregion

    #region TriggerDelegateObjectReference
    [Header("Triggers")]
    [SerializeField] private TriggerDelegateObject handTrigger;
    [SerializeField] private TriggerDelegateObject fingerTrigger;
    #endregion

    #region Meshes
    [Header("Meshes")]
    [SerializeField] private GameObject lid;
    [SerializeField] private float lidTotalTime;
    [SerializeField] private float lidCloseTotalTime;
    [SerializeField] private LeanTweenType openLeanTweenType;
    [SerializeField] private LeanTweenType closeLeanTweenType;

    #endregion

    #region Audio Serialized Fields

    [Header("Audio")]
    [SerializeField] private float openSoundDelay;
    [SerializeField] private float closeSoundDelay;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip openSound;
    [SerializeField] private AudioClip closeSound;
    [SerializeField] private AudioClip splatSound;

    #endregion

    public OnFingerTouchedDelegate OnFingerTouched;

    private bool isOpen;
    private bool isOpening;

    private bool isClosed;
    private bool isClosing;
    
    
    /// <summary>
    /// Queue flags carry a request from the triggers or buttons to the next Update, where the
    /// opposite move's in-progress flag can hold it back.
    /// </summary>
    private bool isQueueingOpen;
    private bool isQueueingClose;
    
    private List<GameObject> handObjectsInTrigger;
    
    private List<GameObject> fingertips = new List<GameObject>();

    private bool hasSentDelegate;
    
    
    #region Button Methods
    /// <summary>
    /// NaughtyAttributes inspector buttons for opening, closing or snapping the lid back to
    /// identity rotation.
    /// </summary>
    [Button("Open")]
    void Open()
    {
        QueueOpenLid();
    }

    [Button("Close")]
    void Close()
    {
        QueueCloseLid();
    }

    [Button("Reset")]
    void ResetB()
    {
        ResetLid();
    }
    #endregion

    private void Start()
    {
        handObjectsInTrigger = new List<GameObject>();
        handTrigger.OnTriggerEnterEvent += CheckHandEnter;
        handTrigger.OnTriggerExitEvent += CheckHandExit;
        fingerTrigger.OnTriggerEnterEvent += OnFingerTriggerEnter;
    }

    private void Update()
    {
        // Open is tested first: if both flags are set, the open starts this frame and the close
        // stays queued until FinishOpen clears isOpening.
        if (isQueueingOpen && !isClosing)
        {
            OpenLid();
            isQueueingOpen = false;
        }

        else if (isQueueingClose && !isOpening)
        {
            CloseLid();
            isQueueingClose = false;
        }
    }


    private void OnFingerTriggerEnter(Collider other)
    {
        if (CheckIfIsFingertip(other.gameObject))
        {
            if (!audioSource.isPlaying)
            {
                audioSource.PlayOneShot(splatSound);
            }
            
            // hasSentDelegate is set only here and never cleared, so OnFingerTouched fires once
            // for the life of the pad.
            if (!hasSentDelegate)
            {
                OnFingerTouched?.Invoke();
                hasSentDelegate = true;
            }
            

        }
    }

    private bool CheckIfIsFingertip(GameObject other)
    {
        if (fingertips.Contains(other))
        {
            return true;
        }
        return false;
    }

    private void CheckHandEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("hand"))
        {
            // Each hand collider is counted on its own; the lid queues an open only when the count
            // goes from 0 to 1, and a close only when it falls from 1 to 0.
            handObjectsInTrigger.Add(other.gameObject);
            
            if (handObjectsInTrigger.Count == 1)
            {
                // has triggered for the first time
                QueueOpenLid();
            }
            
        }
    }

    private void CheckHandExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs("hand"))
        {
            handObjectsInTrigger.Remove(other.gameObject);
            
            if (handObjectsInTrigger.Count == 0)
            {
                // has fully exited
                QueueCloseLid();
            }
        }
    }
    
    private void ResetLid()
    {
        lid.transform.localRotation = Quaternion.identity;
    }

    public void QueueOpenLid()
    {
        // Queuing an open cancels any pending close; the open is skipped when the lid is already
        // open or opening.
        isQueueingClose = false;
        if (!isOpen && !isOpening)
        {
            isQueueingOpen = true;
        }
    }
    
    private void OpenLid()
    {
        isClosed = false;
        isOpening = true;
        // The sound and FinishOpen are separate delayed calls; FinishOpen waits 0.3 s past the
        // tween, e.g. lidTotalTime 1 keeps isOpening set for 1.3 s.
        LeanTween.delayedCall(openSoundDelay, () => audioSource.PlayOneShot(openSound));
        LeanTween.rotateLocal(lid, lidTargetRotation, lidTotalTime).setEase(openLeanTweenType);
        LeanTween.delayedCall(lidTotalTime + 0.3f, () => { FinishOpen(); });
    }

    private void FinishOpen()
    {
        isOpening = false;
        
        isOpen = true;
    }
    

    public void QueueCloseLid()
    {
        // Unlike QueueOpenLid, this leaves a pending open in place.
        if (!isClosed && !isClosing)
        {
            isQueueingClose = true;
        }
    }
    
    private void CloseLid()
    {
        isOpen = false;
        isClosing = true;
        LeanTween.delayedCall(closeSoundDelay, () => audioSource.PlayOneShot(closeSound));
        
        // Turns the lid about its local X axis by the negated open angle from its current pose,
        // e.g. +122 degrees back from -122, returning it to rest when it starts fully open.
        LeanTween.rotateAroundLocal(lid, Vector3.right, -lidTargetRotation.x, lidCloseTotalTime);
        
        LeanTween.delayedCall(lidCloseTotalTime + 0.3f, () => { FinishClose(); });
    }

    private void FinishClose()
    {
        isClosing = false;
        isClosed = true;
    }

    public delegate void OnFingerTouchedDelegate();
}
