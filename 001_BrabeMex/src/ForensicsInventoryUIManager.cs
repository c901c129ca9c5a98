/*
 * Runs the inventory screen of a hand-held forensics menu: it switches between inventory,
 * instructions, photos and lab pages, pages through taken photos, and, when usesNewTravel is set,
 * drives a two-step travel between lab and field. A go-to button shows a wait prompt and marks its
 * destination, then Yes teleports and No cancels. After the teleport the opposite travel button
 * reappears. Photos are read from the shared lists in photoManager, and the lab tab stays visible
 * only for the Photon master client once the room is joined.
 */
using System.Collections;
using TMPro;
using UMA;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using Photon.Pun;

public class ForensicsInventoryUIManager : MonoBehaviour
{
    [Header("Travel")]
    [SerializeField] private bool usesNewTravel;
    [SerializeField] private TeleportClass goToLab;
    [SerializeField] private TeleportClass goToField;
    [SerializeField] private Button goToLabButton;
    [SerializeField] private Button goToFieldButton;
    [SerializeField] private Button travelYesButton;
    [SerializeField] private Button travelNoButton;
    [SerializeField] private GameObject travelWaitPrompt;

    /// <summary>
    /// Set by ClickGoToLab or ClickGoToField and read by the Yes and No handlers, so it stays null
    /// until one of the go-to buttons has been clicked.
    /// </summary>
    [HideInInspector] public TeleportClass currentSelectedTeleportType;
    private Button currentSelectedTravelButton;
    /// <summary>
    /// The button shown again once the delayed after-teleport event fires, always the opposite of
    /// the one just used.
    /// </summary>
    private Button nextTravelButton;

    [Header("Main Pages")]
    [SerializeField] private GameObject inventoryPage;
    [SerializeField] private GameObject instructionsPage;
    [SerializeField] private GameObject photosPage;
    [SerializeField] private GameObject labPage;
    [SerializeField] private GameObject labReminder;
    [SerializeField] private GameObject instructionsReminder;
    /// <summary>
    /// Once true, OpenInventoryPage stops reopening the lab reminder; set when the lab page is
    /// opened or when this client is not the master client.
    /// </summary>
    private bool hasClosedLabReminder;

    [Header("Lab Tab")] [SerializeField] private GameObject labTab;

    [Header("Photos")]
    [SerializeField] private ForensicsPhotosManager photoManager;
    [SerializeField] private Image displayImage;
    [SerializeField] private TextMeshProUGUI polaroidTimeText;
    [SerializeField] private TextMeshProUGUI polaroidDetectiveNameText;
    /// <summary>
    /// Index into photoManager.photoSprites and dateTimes, which are read in parallel and so must
    /// stay the same length.
    /// </summary>
    private int photoIndex;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    private void Start() {
        if (usesNewTravel) {
            goToLabButton.onClick.AddListener(ClickGoToLab);
            goToFieldButton.onClick.AddListener(ClickGoToField);
            travelYesButton.onClick.AddListener(ClickYesTravel);
            travelNoButton.onClick.AddListener(ClickNoTravel);
            // Until a destination is picked, the lab button counts as the selected one.
            currentSelectedTravelButton = goToLabButton;
        }

        // Runs as a coroutine because master-client status is only known after the room is joined.
        StartCoroutine(DisableLabTabIfNotMasterClient());
        polaroidDetectiveNameText.text = "Detective " + PhotonNetwork.NickName;
    }
    
    /// <summary>
    /// First step of travel: shows the wait prompt, activates the lab destination over the network
    /// and remembers which teleport and button Yes or No should act on.
    /// </summary>
    private void ClickGoToLab() {
        travelWaitPrompt.SetActive(true);
        goToLab.SetDestinationActiveNetworked(true);
        currentSelectedTeleportType = goToLab;
        currentSelectedTravelButton = goToLabButton;
        nextTravelButton = goToFieldButton;
    }

    private void ClickGoToField() {
        travelWaitPrompt.SetActive(true);
        goToField.SetDestinationActiveNetworked(true);
        currentSelectedTeleportType = goToField;
        currentSelectedTravelButton = goToFieldButton;
        nextTravelButton = goToLabButton;
    }

    /// <summary>
    /// Hides the button just used, starts the networked teleport and arranges for the opposite
    /// button to appear once the teleport's delayed event fires.
    /// </summary>
    private void ClickYesTravel() {
        currentSelectedTravelButton.gameObject.SetActive(false);
        currentSelectedTeleportType.TeleportClassToLocationNetworked();
        currentSelectedTeleportType.delayedAfterTeleportEvent.AddListener(EnableNextTravelButton);
        travelWaitPrompt.SetActive(false);
    }
    
    /// <summary>
    /// Cancels the pending choice, leaving the destination active if travel to it is already under
    /// way.
    /// </summary>
    private void ClickNoTravel() {
        currentSelectedTeleportType.SetDestinationInactiveIfNotAlreadyGoingToIt();
        travelWaitPrompt.SetActive(false);
    }

    private void EnableNextTravelButton() {
        nextTravelButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits until the client is in a room, then hides the lab tab and its reminder for every
    /// client that is not the master.
    /// </summary>
    IEnumerator DisableLabTabIfNotMasterClient() {
        yield return new WaitUntil(() => PhotonNetwork.InRoom);

        if (!PhotonNetwork.IsMasterClient) {
            labTab.SetActive(false);
            labReminder.SetActive(false);
            hasClosedLabReminder = true;
        }
    }

    public void OpenInventoryPage() {
        instructionsPage.SetActive(false);
        photosPage.SetActive(false);
        labPage.SetActive(false);

        inventoryPage.SetActive(true);

        // The reminder comes back on every visit to the inventory page until the lab page has been
        // opened once.
        if (!hasClosedLabReminder)
            labReminder.SetActive(true);

        PlayPageTurnSound();
    }

    /// <summary>
    /// Opening instructions also clears both reminders, since the player has now seen the
    /// instructions.
    /// </summary>
    public void OpenInstructionsPage() {
        instructionsReminder.SetActive(false);
        labReminder.SetActive(false);

        photosPage.SetActive(false);
        inventoryPage.SetActive(false);
        labPage.SetActive(false);

        instructionsPage.SetActive(true);

        PlayPageTurnSound();
    }

    public void OpenPhotosPage() {
        inventoryPage.SetActive(false);
        instructionsPage.SetActive(false);
        labPage.SetActive(false);

        photosPage.SetActive(true);

        // Shows the newest photo and points photoIndex at it, so the next and previous buttons
        // step from the shown one.
        if (photoManager.photoSprites.Count > 0) {
            displayImage.sprite = photoManager.photoSprites[photoManager.photoSprites.Count - 1];
            polaroidTimeText.text = photoManager.dateTimes[photoManager.photoSprites.Count - 1];
        }

        // Keeps the index at 0 when there are no photos; with 3 photos it becomes 2, the newest.
        photoIndex = Mathf.Max(0, photoManager.photoSprites.Count - 1);

        PlayPageTurnSound();
    }

    /// <summary>
    /// Opening the lab page marks the reminder as dealt with for the rest of the session.
    /// </summary>
    public void OpenLabPage() {
        labReminder.SetActive(false);
        hasClosedLabReminder = true;
        inventoryPage.SetActive(false);
        instructionsPage.SetActive(false);
        photosPage.SetActive(false);
        labPage.SetActive(true);

        PlayPageTurnSound();
    }
    

    /// <summary>
    /// Steps to a newer photo; with a single photo, or when already on the last one, nothing
    /// changes.
    /// </summary>
    public void IncreasePhotoIndex() {
        if (photoManager.photoSprites.Count > 1 && photoIndex < photoManager.photoSprites.Count - 1) {
            photoIndex++;
            displayImage.sprite = photoManager.photoSprites[photoIndex];
            polaroidTimeText.text = photoManager.dateTimes[photoIndex];
        }
    }

    /// <summary>
    /// Steps to an older photo, stopping at index 0.
    /// </summary>
    public void DecreasePhotoIndex() {
        if (photoManager.photoSprites.Count > 1 && photoIndex > 0) {
            photoIndex--;
            displayImage.sprite = photoManager.photoSprites[photoIndex];
            polaroidTimeText.text = photoManager.dateTimes[photoIndex];
        }
    }

    public void CloseWaitPrompt() {
        travelWaitPrompt.SetActive(false);
    }

    public void PlayPageTurnSound() {
        audioSource.Play();
    }
}
