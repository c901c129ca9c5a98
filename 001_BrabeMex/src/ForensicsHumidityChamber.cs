/*
 * Puts a piece of evidence in a chamber and spins it. When the evidence gets super-glue and has
 * fingerprint surfaces that are not yet ready for collection, it closes the door, fades those
 * fingerprints in, and reopens the door when they are done. The place point's add and remove
 * events drive AddEvidence and RemoveEvidence on each client. A spray on the evidence calls
 * SetValidFingerprints, which fills the fingerprint list and calls CloseDoor, and the close's end
 * callback starts the fade. FixedUpdate watches the first fingerprint's fade on the master client,
 * which then sends FinishProcess to all clients to reopen the door and ring the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class ForensicsHumidityChamber : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private GameObject door;
    /// <summary>
    /// Angle in degrees for the door tween; CloseDoor tweens by its negation, so an open followed
    /// by a close cancels out.
    /// </summary>
    private int doorOpenAngle = -117;
    /// <summary>
    /// Pose the door snaps to once the open tween ends; its y differs from the tweened -117, so the
    /// resting angle comes from this value, not from the tween.
    /// </summary>
    private Vector3 doorOpenFinalRotation = new Vector3(0, -117.68f, 0);
    [SerializeField] private PlacePointNetworked placePointNetworked;
    [SerializeField] private GameObject placeEvidenceSphere;

    [Header("Audio")] [SerializeField] private AudioSource doorOpenAudioSource;
    [SerializeField] private AudioSource doorCloseAudioSource;
    [SerializeField] private AudioSource timerDingAudioSource;
    [SerializeField] private AudioSource timerTickAudioSource;
    
    [Header("Pages")] [SerializeField] private GameObject warningPage;
    [SerializeField] private GameObject descriptionPage;
    
    private GameObject placedEvidence;
    /// <summary>
    /// Sprayed surfaces that StartProcess fades in; FixedUpdate reads only index 0 to decide when
    /// the process is done.
    /// </summary>
    private List<SprayableFingerprintSurface> fingerPrintsOnEvidence = new List<SprayableFingerprintSurface>();
    private bool hasStartedLerpingFingerprints;
    /// <summary>
    /// The door starts open. FennoLin and CloseDoor flip both flags together at tween start, so
    /// each one acts only from the other's end state, and repeat calls during a swing are ignored.
    /// </summary>
    private bool isDoorOpen = true;
    private bool isDoorClosed;

    private void Start()
    {
        placePointNetworked.OnPlace.AddListener(AddEvidence);
        placePointNetworked.OnRemove.AddListener(RemoveEvidence);
    }

    private void AddEvidence(PlacePoint placePoint, Grabbable grabbable)
    {
        // The networked place point raises OnPlace on every client, a late joiner through its sync,
        // and removal likewise, so each client adds here; a buffered add would replay for late
        // joiners evidence that was removed since.
        AddEvidenceBuffered(grabbable.gameObject.GetPhotonView().ViewID);
    }

    private void AddEvidenceBufferedNetworked(int viewID)
    {
        photonView.SendTelegram("StartHumidityProcess", RpcTarget.AllBuffered, viewID);
    }
    
    /// <summary>
    /// Runs on every client from the place point's OnPlace, including late joiners through its sync.
    /// </summary>
    private void AddEvidenceBuffered(int viewID)
    {
        PhotonView evidenceView = PhotonView.Find(viewID);
        GameObject evidence = evidenceView.gameObject;
        
        // Spins the evidence about y with a speed of 30 while it is placed; RemoveEvidence
        // destroys this component again.
        RotateTransform rot = evidence.AddComponent<RotateTransform>();
        rot.Speed.y = 30;
        
        placedEvidence = evidence;
        placeEvidenceSphere.SetActive(false);

        // Runs after placedEvidence is set because HasValidFingerprints reads it. Evidence with no
        // surfaces, or with only surfaces already ready for collection, gets the warning page
        // instead of a spray listener.
        if (!HasValidFingerprints())
        {
            StartCoroutine(ActivateWarningPageCoroutine());
            return;
        }
        
        SprayableFingerprintSurface[] fingerPrints = evidence.GetComponentsInChildren<SprayableFingerprintSurface>();
        // Only the first surface's sprayable component is listened to. The direct call after it
        // means evidence that already holds super-glue closes the door at once.
        fingerPrints[0].sprayableComponent.OnSpray += SetValidFingerprints;
        SetValidFingerprints(fingerPrints[0].sprayableComponent.currentRecievedLiquid);
    }

    private void RemoveEvidence(PlacePoint placePoint, Grabbable grabbable)
    {
        // Unity's object bool check is false when nothing is placed or the object was destroyed,
        // so a remove with no prior add does nothing.
        if (placedEvidence)
        {
            Destroy(placedEvidence.GetComponent<RotateTransform>());
            
            placedEvidence = null;
            fingerPrintsOnEvidence.Clear();
            hasStartedLerpingFingerprints = false;
            placeEvidenceSphere.SetActive(true);
        }
    }
    
    public void FennoLin()
    {
        if (!isDoorOpen && isDoorClosed)
        {
            // Rotates -117 degrees around local up over 1.5 s; the delayed call at 1.7 s, after
            // the tween ends, snaps the door to the exact open pose.
            LeanTween.rotateAroundLocal(door, Vector3.up, doorOpenAngle, 1.5f).setEase(LeanTweenType.easeOutSine);
            LeanTween.delayedCall(1.7f, () =>
            {
                EndDoorOpen();
            });
            
            doorOpenAudioSource.Play();
            isDoorOpen = true;
            isDoorClosed = false;
        }
    }
    
    private void EndDoorOpen()
    {
        door.transform.localRotation = Quaternion.Euler(doorOpenFinalRotation);
    }
    
    public void CloseDoor()
    {
        if (!isDoorClosed && isDoorOpen)
        {
            // Closing takes 3.5 s. EndDoorClose runs at 3.7 s, so the fingerprint fade starts only
            // after the door is shut, and the rotation is reset to zero.
            LeanTween.rotateAroundLocal(door, Vector3.up, -doorOpenAngle, 3.5f).setEase(LeanTweenType.easeOutSine);
            LeanTween.delayedCall(3.7f, () =>
            {
                EndDoorClose();
            });
            
            doorCloseAudioSource.Play();
            isDoorClosed = true;
            isDoorOpen = false;
        }
    }
    
    private void EndDoorClose()
    {
        StartProcess();
        door.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }
    
    private void StartProcess()
    {
        // The tick plays only when there are fingerprints to develop. An empty list runs no fade
        // and leaves hasStartedLerpingFingerprints false, so FixedUpdate never finishes.
        if (fingerPrintsOnEvidence.Count > 0)
        {
            timerTickAudioSource.Play();
        }

        foreach (var FP in fingerPrintsOnEvidence)
        {
            FP.ActivateVisibilityLerp();
            hasStartedLerpingFingerprints = true;
        }
    }
    
    private void SetValidFingerprints(SpritzerLiquidType incomingSpritzerLiquid)
    {
        // Only a super-glue spray counts; other liquid types are ignored. A surface counts when
        // its sprayable reports hasBeenSprayed: for example, three surfaces with two sprayed add
        // two entries and close the door.
        if (HasValidFingerprints() && incomingSpritzerLiquid == SpritzerLiquidType.SuperGlue)
        {
            bool foundFingerprint = false;
            SprayableFingerprintSurface[] fingerPrints = placedEvidence.GetComponentsInChildren<SprayableFingerprintSurface>();
            
            foreach (var FP in fingerPrints)
            {
                if (FP.sprayableComponent.hasBeenSprayed)
                {
                    fingerPrintsOnEvidence.Add(FP);
                    foundFingerprint = true;
                }
            }

            if (foundFingerprint && fingerPrintsOnEvidence.Count > 0)
            {
                CloseDoor();
            }
        }
    }

    private bool HasValidFingerprints()
    {
        // True as soon as one surface is not yet ready for collection. For example, [ready, not
        // ready] gives true, while [ready, ready] or no surfaces at all give false.
        if (placedEvidence && placedEvidence.GetComponentsInChildren<SprayableFingerprintSurface>().Length > 0)
        {
            SprayableFingerprintSurface[] fingerPrints = placedEvidence.GetComponentsInChildren<SprayableFingerprintSurface>();
            foreach (var FP in fingerPrints)
            {
                if (FP.isFingerprintReadyForCollection) continue;
                return true;
            }
        }
        return false;
    }

    private IEnumerator ActivateWarningPageCoroutine()
    {
        descriptionPage.SetActive(false);
        warningPage.SetActive(true);
        // The warning stays up for 3 s, then the description page returns.
        yield return new WaitForSeconds(3);
        warningPage.SetActive(false);
        descriptionPage.SetActive(true);
    }

    private void FixedUpdate()
    {
        // Index 0 is in range because the flag is set only inside StartProcess's loop over a
        // non-empty list. Only the master sends FinishProcess, so one client decides for all.
        if (hasStartedLerpingFingerprints && fingerPrintsOnEvidence[0].lerpAlpha >= 1)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                FinishProcessNetworked();
            }
        }
    }

    private void FinishProcessNetworked()
    {
        photonView.SendTelegram(nameof(FinishProcess), RpcTarget.AllBuffered);
    }
    
    /// <summary>
    /// Runs on each client through the buffered telegram. It clears the flag so FixedUpdate stops
    /// checking, reopens the door, and swaps the tick for the ding.
    /// </summary>
    private void FinishProcess()
    {
        hasStartedLerpingFingerprints = false;
        FennoLin();
        timerTickAudioSource.Stop();
        timerDingAudioSource.Play();
    }

    public void LazyRegister()
    {
        // "StartHumidityProcess" routes to AddEvidenceBuffered, which takes the evidence's view
        // ID.
        Telegram.Register("StartHumidityProcess", photonView, new Action<int>(AddEvidenceBuffered));
        Telegram.Register("FinishProcess", photonView, new Action(FinishProcess));
    }
}
