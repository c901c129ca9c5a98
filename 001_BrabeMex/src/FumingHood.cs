/*
 * Drives a fuming hood experiment with a sliding window, a place point for evidence, one for a
 * flask, and a hot plate tray. Placing and removing evidence or a flask goes through buffered
 * telegrams, so each client, late joiners included, holds the same placed objects and flags; tray
 * events and the buttons act locally. PushStartExperimentButton starts fuming the evidence's
 * fingerprint surfaces once the window is closed, the hot plate is ready and a flask with water is
 * in place. Otherwise it reports the first failing condition through a tutorial delegate, and
 * pressing it while running pauses the fuming. The window will not close while the container's
 * door is open.
 */
using System;
using Autohand;
using BrabeMex.Fluids;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class FumingHood : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// Hooks called directly, such as onDoorOpen or onEvidencePlace, need a subscriber; those
    /// invoked with ?. may be left empty.
    /// </summary>
    public delegate void FumingHoodTutorialDelegate();

    /// <summary>
    /// During a slide, isOpeningDoor or isClosingDoor is true and both isDoorOpen and isDoorClosed
    /// are false. The window starts closed.
    /// </summary>
    [HideInInspector] public bool isOpeningDoor;
    [HideInInspector] public bool isClosingDoor;
    [HideInInspector] public bool isDoorOpen;
    [HideInInspector] public bool isDoorClosed = true;

    public FumingHoodTutorialDelegate onDoorOpen;
    public FumingHoodTutorialDelegate onDoorClose;
    public FumingHoodTutorialDelegate onEvidencePlace;
    public FumingHoodTutorialDelegate onEvidenceRemove;
    public FumingHoodTutorialDelegate onFlaskPlace;
    public FumingHoodTutorialDelegate onFlaskRemove;
    public FumingHoodTutorialDelegate onGlueTrayPlace;
    public FumingHoodTutorialDelegate onGlueTrayRemove;
    public FumingHoodTutorialDelegate onPressStartExperiment;
    public FumingHoodTutorialDelegate onEvidenceNotFumable;
    public FumingHoodTutorialDelegate onContainerDoorNotClosed;
    public FumingHoodTutorialDelegate onNoEvidencePlaced;
    public FumingHoodTutorialDelegate onDoorNotClosed;
    public FumingHoodTutorialDelegate onHotPlateNotReady;
    public FumingHoodTutorialDelegate onNoFlaskPlaced;
    public FumingHoodTutorialDelegate onFlaskWithNoWater;

    [Header("Refs")] 
    [SerializeField] private GameObject door;
    [SerializeField] private Transform doorClosedDestination;
    [SerializeField] private Transform doorOpenDestination;
    
    [SerializeField] private PlacePointNetworked evidencePlacepoint;
    [SerializeField] private PlacePointNetworked flaskPlacepoint;
    public FumingHoodContainer fumingHoodContainer;
    public ForensicsHotPlate hotPlate;

    [Header("Audio")] [SerializeField] private AudioSource ventilatorAudioSource;
    [SerializeField] private AudioSource windowOpenAudioSource;
    [SerializeField] private AudioSource windowCloseAudioSource;

    private ForensicsPhysicalEvidence placedEvidence;
    
    private ForensicsLabFlask placedFlask;
    
    /// <summary>
    /// Fingerprint surfaces on the placed evidence, inactive ones included; null while nothing is
    /// placed.
    /// </summary>
    public FumableFingerprintSurface[] fingerprintsOnEvidence { get; private set; }
    public bool isTurnedOn { get; private set; }
    
    public bool hasEvidencePlaced { get; private set; }
    public bool hasFlaskPlaced { get; private set; }
    /// <summary>
    /// Set only from the flask's liquid state at placement, so liquid added after the flask is
    /// placed is not seen until it is placed again.
    /// </summary>
    public bool hasFlaskWithWaterPlaced { get; private set; }
    public bool hasGlueTrayPlaced { get; private set; }

    private void Start()
    {
        evidencePlacepoint.OnPlace.AddListener(PlaceEvidence);
        evidencePlacepoint.OnRemove.AddListener(RemoveEvidence);
        flaskPlacepoint.OnPlace.AddListener(PlaceFlask);
        flaskPlacepoint.OnRemove.AddListener(RemoveFlask);
        hotPlate.OnTrayPlace += AddTrayToHotPlate;
        hotPlate.OnTrayRemove += RemoveTrayFromHotPlate;
    }

    public void PressDoorButton()
    {
        // Presses during a slide are ignored. After a slide, exactly one of isDoorOpen or
        // isDoorClosed is true, and that picks the direction.
        if (isOpeningDoor || isClosingDoor) return;
        if (isDoorClosed)
        {
            FennoLin();
        }
        else if (isDoorOpen)
        {
            CloseDoor();
        }
    }

    public void FennoLin()
    {
        isOpeningDoor = true;
        isDoorClosed = false;
        
        windowOpenAudioSource.Play();
        onDoorOpen();
        // Slides to the open destination over 2.1 s; EndDoorOpen runs on a delayed call of the
        // same length and sets isDoorOpen.
        LeanTween.move(door, doorOpenDestination.position, 2.1f).setEase(LeanTweenType.easeOutSine);
        LeanTween.delayedCall(2.1f, () =>
        {
            EndDoorOpen();
        });
    }

    private void EndDoorOpen()
    {
        Debug.LogError("End Door open");
        isOpeningDoor = false;
        isDoorOpen = true;
    }
    
    public void CloseDoor()
    {
        // The window closes only when the container's IsDoorOpen is false; otherwise it stays put
        // and onContainerDoorNotClosed fires.
        if (!fumingHoodContainer.IsDoorOpen)
        {
            isClosingDoor = true;
            isDoorOpen = false;
            
            windowCloseAudioSource.Play();
            LeanTween.move(door, doorClosedDestination.position, 1.8f).setEase(LeanTweenType.clamp);
            LeanTween.delayedCall(1.8f, () =>
            {
                EndDoorClose();
            });
        }
        else
        {
            onContainerDoorNotClosed();
        }
    }

    private void EndDoorClose()
    {
        Debug.LogError("End Door close");
        
        // onDoorClose fires before the flags settle, so a listener still sees isClosingDoor true
        // and isDoorClosed false.
        onDoorClose();        
        isClosingDoor = false;
        isDoorClosed = true;
    }

    public void PushStartExperimentButton()
    {
        // Three cases: not running with evidence placed tries to start; no evidence placed reports
        // that, whether or not the hood is running; running with evidence pauses.
        if (!isTurnedOn && placedEvidence != null)
        {
            Debug.LogError("Is not turned on already, and we have fingerprints on evidence");
            // All conditions must hold at once. Otherwise the checks below report only the first
            // failure, in this order: window, hot plate, fingerprints, flask, water. For example,
            // with the window closed, the plate ready, two surfaces and a dry flask, the first
            // four checks pass and onFlaskWithNoWater fires.
            if (isDoorClosed && hotPlate.IsReadyForExperiment() && fingerprintsOnEvidence != null && fingerprintsOnEvidence.Length > 0 && hasFlaskPlaced && hasFlaskWithWaterPlaced)
            {
                Debug.LogError("Door is closed, hotplate is ready");
                ventilatorAudioSource.Play();
                foreach (FumableFingerprintSurface FP in fingerprintsOnEvidence)
                {
                    FP.ActivateVisibilityLerp();
                }

                isTurnedOn = true;
                onPressStartExperiment();
            }
            else if (!isDoorClosed)
            {
                onDoorNotClosed?.Invoke();
            }
            else if (!hotPlate.IsReadyForExperiment())
            {
                onHotPlateNotReady?.Invoke();
            }
            else if (fingerprintsOnEvidence == null || fingerprintsOnEvidence.Length == 0)
            {
                onEvidenceNotFumable?.Invoke();
            }
            else if (!hasFlaskPlaced)
            {
                onNoFlaskPlaced?.Invoke();
            }
            else if (!hasFlaskWithWaterPlaced)
            {
                onFlaskWithNoWater?.Invoke();
            }
        }
        else if (placedEvidence == null)
        {
            onNoEvidencePlaced();
        }
        else
        {
            // The ventilator stops and each surface's fade pauses; a later press with all
            // conditions met calls ActivateVisibilityLerp again.
            ventilatorAudioSource.Stop();
            isTurnedOn = false;
            if (fingerprintsOnEvidence != null)
            {
                foreach (FumableFingerprintSurface FP in fingerprintsOnEvidence)
                {
                    FP.PauseVisibilityLerp();
                }
            }
        }
    }

    private void PlaceEvidence(PlacePoint placePoint, Grabbable grabbable)
    {
        // Only the master sends the buffered place telegram, so one placement reaches each client
        // once, later joiners included.
        if (PhotonNetwork.IsMasterClient)
        {
            PlaceEvidenceBufferedNetworked(grabbable.gameObject.GetPhotonView().ViewID);
        }
    }
    
    private void PlaceEvidenceBufferedNetworked(int viewID)
    {
        photonView.SendTelegram(nameof(PlaceEvidenceBuffered), RpcTarget.AllBuffered, viewID);
    }
    
    private void PlaceEvidenceBuffered(int viewID)
    {
        // GetComponent yields null for an object without ForensicsPhysicalEvidence, and then
        // nothing else changes.
        placedEvidence = PhotonView.Find(viewID).GetComponent<ForensicsPhysicalEvidence>();
        if (placedEvidence != null)
        {
            onEvidencePlace();
            hasEvidencePlaced = true;
            
            // Spins the evidence with speed 30 on both y and x while it is in the hood;
            // RemoveEvidenceBuffered destroys this component.
            RotateTransform rot = placedEvidence.gameObject.AddComponent<RotateTransform>();
            rot.Speed.y = 30;
            rot.Speed.x = 30;
            
            fingerprintsOnEvidence = new FumableFingerprintSurface[placedEvidence.GetComponentsInChildren<FumableFingerprintSurface>(true).Length];
            // The true argument includes surfaces on inactive children.
            fingerprintsOnEvidence = placedEvidence.GetComponentsInChildren<FumableFingerprintSurface>(true);
        }
        
    }
    
    private void RemoveEvidence(PlacePoint placePoint, Grabbable grabbable)
    {
        // Each client where OnRemove fires sends the buffered remove telegram, unlike placement,
        // which only the master sends.
        RemoveEvidenceBufferedNetworked();
    }
    
    private void RemoveEvidenceBufferedNetworked()
    {
        photonView.SendTelegram(nameof(RemoveEvidenceBuffered), RpcTarget.AllBuffered);
    }
    
    private void RemoveEvidenceBuffered()
    {
        if (placedEvidence != null)
        {
            if (placedEvidence.GetComponent<RotateTransform>())
            {
                Destroy(placedEvidence.GetComponent<RotateTransform>());
            }
        }
        
        // The state is reset and onEvidenceRemove fires even when nothing was placed.
        placedEvidence = null;
        hasEvidencePlaced = false;
        fingerprintsOnEvidence = null;
        onEvidenceRemove();
    }

    private void PlaceFlask(PlacePoint placePoint, Grabbable grabbable)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            PlaceFlaskBufferedNetworked(grabbable.gameObject.GetPhotonView().ViewID);
        }
    }
    
    private void PlaceFlaskBufferedNetworked(int viewID)
    {
        photonView.SendTelegram(nameof(PlaceFlaskBuffered), RpcTarget.AllBuffered, viewID);
    }
    
    private void PlaceFlaskBuffered(int viewID)
    {
        // Unlike evidence placement, there is no null check here: the placed object must carry
        // ForensicsLabFlask.
        placedFlask = PhotonView.Find(viewID).GetComponent<ForensicsLabFlask>();
        // A dry flask still counts as placed, and onFlaskWithNoWater is raised at once.
        if (placedFlask.hasLiquid)
        {
            hasFlaskWithWaterPlaced = true;
        }
        else
        {
            onFlaskWithNoWater?.Invoke();
        }

        onFlaskPlace();
        hasFlaskPlaced = true;
    }
    
    private void RemoveFlask(PlacePoint placePoint, Grabbable grabbable)
    {
        RemoveFlaskBufferedNetworked();
    }
    
    private void RemoveFlaskBufferedNetworked()
    {
        photonView.SendTelegram(nameof(RemoveFlaskBuffered), RpcTarget.AllBuffered);
    }
    
    private void RemoveFlaskBuffered()
    {
        placedFlask = null;
        hasFlaskPlaced = false;
        // The water flag is cleared with the placement, so the next flask is judged fresh.
        hasFlaskWithWaterPlaced = false;
        onFlaskRemove();
    }
    
    /// <summary>
    /// Tray events come from the hot plate's own C# events and are handled locally, without a
    /// telegram.
    /// </summary>
    private void AddTrayToHotPlate()
    {
        onGlueTrayPlace();
        hasGlueTrayPlaced = true;
    }
    
    private void RemoveTrayFromHotPlate()
    {
        onGlueTrayRemove();
        hasGlueTrayPlaced = false;
    }

    public void LazyRegister()
    {
        // These names match the nameof strings used when sending, so renaming a method means
        // renaming its entry here too.
        Telegram.Register("PlaceEvidenceBuffered", photonView, new Action<int>(PlaceEvidenceBuffered));
        Telegram.Register("RemoveEvidenceBuffered", photonView, new Action(RemoveEvidenceBuffered));
        Telegram.Register("PlaceFlaskBuffered", photonView, new Action<int>(PlaceFlaskBuffered));
        Telegram.Register("RemoveFlaskBuffered", photonView, new Action(RemoveFlaskBuffered));
    }
}
