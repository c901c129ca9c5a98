/*
 * Lets a player page through the shared forensic photos and then pick a suspect database entry,
 * whose fingerprint mesh is shown in a compare view. Clicking an entry sends that entry's
 * PhotonView ID in a "SelectDatabaseEntry" telegram to all clients. Each client looks the entry up
 * by that ID, shows its mesh, and swaps to the after-selection container, so every client ends up
 * on the same selection. Photo paging changes only the local index and is not sent over the
 * network. OpenPage resets the page to the first photo and the before-selection container.
 */
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FingerprintCompareApp : LabComputerPage
{
    [SerializeField] private ForensicsPhotosManager photoManager;

    [Header("Initial Picture Select Page")]
    [SerializeField] private GameObject pictureSelectPage;
    [SerializeField] private Image pictureSelectDisplayImage;
    [SerializeField] private Button pictureSelectIncrementPhotoButton;
    [SerializeField] private Button pictureSelectDecrementPhotoButton;
    [SerializeField] private Button pictureSelectBackButton;
    [SerializeField] private TextMeshProUGUI pictureSelectTimeText;
    [SerializeField] private TextMeshProUGUI pictureSelectDetectiveNameText;
    [SerializeField] private TextMeshProUGUI pictureSelectPhotoIndexText;

    /// <summary>
    /// Zero-based index into photoManager.photoSprites, and also into dateTimes, which is read with
    /// the same index and so needs at least as many entries.
    /// </summary>
    private int pictureSelectPhotoIndex;

    [Header("Fingerprint Compare Page")]
    [SerializeField] private GameObject fingerprintComparePage;
    [SerializeField] private MeshFilter suspectFingerprintMeshFilter;
    [SerializeField] private Button fingerprintCompareBackButton;

    [SerializeField] private GameObject beforeFingerprintSelectionContainer;
    [SerializeField] private GameObject afterFingerprintSelectionContainer;

    private void Start()
    {
        // GetComponentsInChildren without includeInactive returns only entries that are active at
        // Start, so an entry enabled later gets no click handler.
        foreach (LabComputerDatabaseEntry entry in fingerprintComparePage.GetComponentsInChildren<LabComputerDatabaseEntry>())
        {
            entry.OnEntryClick += SelectDatabaseEntryNetworked;
        }

        pictureSelectBackButton.onClick.AddListener(RequestReturnToDesktop);
        // The back button on the compare page is optional; Unity's bool conversion skips it when
        // it is unassigned.
        if (fingerprintCompareBackButton)
            fingerprintCompareBackButton.onClick.AddListener(OpenBeforeSelectionPage);
        pictureSelectIncrementPhotoButton.onClick.AddListener(IncreaseFCPPhotoIndex);
        pictureSelectDecrementPhotoButton.onClick.AddListener(DecreaseFCPPhotoIndex);
    }

    public override void OpenPage(string detectiveName)
    {
        // Calls the parameterless base overload, which is empty in LabComputerPage; it does not
        // recurse into this override.
        base.OpenPage();
        OpenBeforeSelectionPage();

        if (photoManager.photoSprites.Count > 0)
        {
            pictureSelectDisplayImage.sprite = photoManager.photoSprites[0];
            pictureSelectTimeText.text = photoManager.dateTimes[0];
        }

        pictureSelectDetectiveNameText.text = detectiveName;
        pictureSelectPhotoIndex = 0;
        // Example: with 3 photos the counter reads "1/3"; with none it reads "0/0", and the image
        // and time text keep whatever they showed before.
        pictureSelectPhotoIndexText.text = string.Format("{0}/{1}", photoManager.photoSprites.Count > 0 ? pictureSelectPhotoIndex + 1 : 0, photoManager.photoSprites.Count);
    }

    public void IncreaseFCPPhotoIndex()
    {
        // Example: with 3 photos the index climbs 0→1→2 and stops, showing "3/3"; with one photo
        // or none the buttons do nothing.
        if (photoManager.photoSprites.Count > 1 && pictureSelectPhotoIndex < photoManager.photoSprites.Count - 1)
        {
            pictureSelectPhotoIndex++;
            pictureSelectDisplayImage.sprite = photoManager.photoSprites[pictureSelectPhotoIndex];
            pictureSelectTimeText.text = photoManager.dateTimes[pictureSelectPhotoIndex];

            pictureSelectPhotoIndexText.text = string.Format("{0}/{1}", pictureSelectPhotoIndex + 1, photoManager.photoSprites.Count);
        }
    }
    public void DecreaseFCPPhotoIndex()
    {
        // Stops at index 0, so "1/N" is the lowest the counter shows.
        if (photoManager.photoSprites.Count > 1 && pictureSelectPhotoIndex > 0)
        {
            pictureSelectPhotoIndex--;
            pictureSelectDisplayImage.sprite = photoManager.photoSprites[pictureSelectPhotoIndex];
            pictureSelectTimeText.text = photoManager.dateTimes[pictureSelectPhotoIndex];

            pictureSelectPhotoIndexText.text = string.Format("{0}/{1}", pictureSelectPhotoIndex + 1, photoManager.photoSprites.Count);
        }
    }

    private void OpenAfterSelectionPage()
    {
        beforeFingerprintSelectionContainer.SetActive(false);
        afterFingerprintSelectionContainer.SetActive(true);
    }

    private void OpenBeforeSelectionPage()
    {
        beforeFingerprintSelectionContainer.SetActive(true);
        afterFingerprintSelectionContainer.SetActive(false);
    }

    private void FillSuspectFingerprintData(Mesh suspectFingerprintMesh)
    {
        suspectFingerprintMeshFilter.mesh = suspectFingerprintMesh;
    }

    private void SelectDatabaseEntryNetworked(LabComputerDatabaseEntry entry)
    {
        // Sends the view ID instead of the entry, because a component reference cannot travel over
        // the network. Each entry therefore needs its own PhotonView. RpcTarget.All also runs the
        // handler on the sender.
        photonView.SendTelegram("SelectDatabaseEntry", RpcTarget.All, entry.gameObject.GetPhotonView().ViewID);
    }

    private void SelectDatabaseEntry(int entryViewID)
    {
        // Resolves the ID back to the same entry object on each client, then shows its mesh before
        // switching containers.
        LabComputerDatabaseEntry entry = PhotonView.Find(entryViewID).GetComponent<LabComputerDatabaseEntry>();
        FillSuspectFingerprintData(entry.fingerprintMesh);
        OpenAfterSelectionPage();
    }

    public override void LazyRegister()
    {
        // Registered with an int payload to match the view ID sent by
        // SelectDatabaseEntryNetworked; the name string must match exactly.
        Telegram.Register<int>("SelectDatabaseEntry", photonView, SelectDatabaseEntry);
    }
}
