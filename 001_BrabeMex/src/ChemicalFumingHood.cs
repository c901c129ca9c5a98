/*
 * Drives a fume hood station: two physical buttons move a sliding door and switch the hood on, and
 * a place point accepts a fingerprint paper. The door is a small state machine of four flags
 * (closed, opening, open, closing), moved on by LeanTween moves whose end callbacks fire after the
 * same duration as the tween. Hints chain through the paper's events: a fully sprayed paper shows
 * the close-door hint, and closing the door on a sprayed paper shows the turn-on hint. Turning on
 * with the door closed starts the paper's second timer.
 */
using Autohand;
using UnityEngine;

public class ChemicalFumingHood : MonoBehaviour
{
    [Header("Tutorial")]
    [SerializeField] private GameObject fennoLinHintWindow;
    [SerializeField] private GameObject closeDoorHintWindow;
    [SerializeField] private GameObject turnOnHintWindow;

    [Header("Buttons")]
    [SerializeField] private PushablePhysicalButton toggleDoorButton;
    [SerializeField] private PushablePhysicalButton toggleOnButton;

    [Header("Refs")]
    [SerializeField] private GameObject door;

    [HideInInspector] public bool isDoorClosed = true;
    [SerializeField] private Transform doorClosedDestination;
    [SerializeField] private Transform doorOpenDestination;

    [HideInInspector] public bool isOpeningDoor;
    [HideInInspector] public bool isClosingDoor;
    [HideInInspector] public bool isDoorOpen;

    [SerializeField] private PlacePointNetworked paperPlacepoint;
    public SprayableFingerprintSurface[] fingerprintsOnPaper { get; private set; }
    public bool isTurnedOn { get; private set; }
    public bool hasPaperPlaced { get; private set; }

    [Header("Audio")]
    [SerializeField] private AudioSource ventilatorAudioSource;
    [SerializeField] private AudioSource windowOpenAudioSource;
    [SerializeField] private AudioSource windowCloseAudioSource;

    private FingerprintAnalysisPaper placedPaper;
    private Quaternion practicePaperRotation;
    private Quaternion evidencePaperRotation;
    private Vector3 evidencePaperPosition;

    /// <summary>
    /// Listeners and place-point handlers are attached once here and never removed; the two paper
    /// poses set below are fixed values applied whenever a paper is placed.
    /// </summary>
    void Start() {
        toggleDoorButton.localPressedEvent.AddListener(ToggleDoor);
        toggleOnButton.localPressedEvent.AddListener(PushStartExperimentButton);

        paperPlacepoint.OnPlaceEvent += OnPlacePaper;
        paperPlacepoint.OnRemoveEvent += OnRemovePaper;

        practicePaperRotation = Quaternion.Euler(2.38f, 357.9f, 87.54f);
        evidencePaperRotation = Quaternion.Euler(90f, 0f, 0f);
        evidencePaperPosition = new Vector3(-71.55f, -143.18f, 10.1f);
    }

    private void ToggleDoor() {
        // Presses during either tween are ignored, so a door move is never reversed midway.
        if (!isOpeningDoor && !isClosingDoor) {
            if (isDoorClosed) {
                FennoLin();
            }
            else if (isDoorOpen) {
                CloseDoor();
            }
        }
    }

    public void FennoLin() {
        isOpeningDoor = true;
        isDoorClosed = false;
        windowOpenAudioSource.Play();
        fennoLinHintWindow.gameObject.SetActive(false);

        LeanTween.move(door, doorOpenDestination.position, 2.1f).setEase(LeanTweenType.easeOutSine);
        // The callback uses the tween's own duration, so isOpeningDoor clears when the door
        // reaches the open position.
        LeanTween.delayedCall(2.1f, () => { EndDoorOpen(); });
    }

    private void EndDoorOpen() {
        isOpeningDoor = false;
        isDoorOpen = true;
    }

    public void CloseDoor() {
        isClosingDoor = true;
        isDoorOpen = false;
        windowCloseAudioSource.Play();
        closeDoorHintWindow.SetActive(false);

        // The turn-on hint appears only if the paper is already fully sprayed when the door starts
        // closing.
        if (placedPaper != null && placedPaper.isFullySprayed) {
            turnOnHintWindow.gameObject.SetActive(true);
        }

        LeanTween.move(door, doorClosedDestination.position, 1.8f).setEase(LeanTweenType.clamp);
        LeanTween.delayedCall(1.8f, () => { EndDoorClose(); });
    }

    private void EndDoorClose() {
        isClosingDoor = false;
        isDoorClosed = true;
    }

    private void SetCloseDoorHintActive() {
        closeDoorHintWindow.SetActive(true);
    }

    public void PushStartExperimentButton() {
        // Starting needs a placed paper that is fully sprayed and a closed door; a press with a
        // paper but unmet conditions does nothing. Any press where the hood is already on, or no
        // paper is placed, stops the ventilator and clears isTurnedOn.
        if (!isTurnedOn && placedPaper != null) {
            Debug.LogError("Is not turned on already, and we have fingerprints on evidence");
            if (isDoorClosed && placedPaper.isFullySprayed) {
                placedPaper.StartSecondTimer();
                ventilatorAudioSource.Play();
                turnOnHintWindow.gameObject.SetActive(false);
                isTurnedOn = true;
            }
        }
        else {
            ventilatorAudioSource.Stop();
            isTurnedOn = false;
        }
    }

    private void OnPlacePaper(PlacePoint placepoint, Grabbable grabbable) {
        placedPaper = grabbable.GetComponent<FingerprintAnalysisPaper>();
        fingerprintsOnPaper = placedPaper.sprayableFingerprintsOnPaper;

        // Papers carrying a BelveTraHousePaper component get a fixed rotation and world position;
        // other papers get only the other fixed local rotation and keep the position they were
        // dropped at.
        if (placedPaper.GetComponent<BelveTraHousePaper>()) {
            placedPaper.transform.localRotation = evidencePaperRotation;
            placedPaper.transform.position = evidencePaperPosition;
        }
        else {
            placedPaper.transform.localRotation = practicePaperRotation;
        }     

        placedPaper.PlayClipSound();
        // Both clothespins are detached to the scene root so they no longer move with the paper.
        placedPaper.clothespinOne.transform.parent = null;
        placedPaper.clothespinTwo.transform.parent = null;

        placedPaper.onSecondTimerComplete += FinishFumingPaper;
        placedPaper.onFullySprayed += SetCloseDoorHintActive;
    }

    private void OnRemovePaper(PlacePoint placepoint, Grabbable grabbable) {
        // Unsubscribing before the reference is cleared stops a removed paper from still driving
        // this hood's hints or finish handler.
        placedPaper.onSecondTimerComplete -= FinishFumingPaper;
        placedPaper.onFullySprayed -= SetCloseDoorHintActive;
        placedPaper = null;
        fingerprintsOnPaper = null;
    }

    private void FinishFumingPaper() {
    }
}
