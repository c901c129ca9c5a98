/*
 * Shows the photos held by a ForensicsPhotosManager one at a time, with each photo's time text, an
 * index counter, and the name passed in on open. The navigation buttons change a local index
 * bounded by the photo count. The back button asks the owning computer to return to the desktop.
 * The paging methods send no telegrams, so each client pages on its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyPhotosApp : LabComputerPage
{
    [SerializeField] private ForensicsPhotosManager photoManager;

    [SerializeField] private Button incrementPhotoButton;
    [SerializeField] private Button decrementPhotoButton;
    [SerializeField] private Button backButton;
    [SerializeField] private Image displayImage;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI detectiveNameText;
    [SerializeField] private TextMeshProUGUI photoIndexText;

    /// <summary>
    /// Zero-based index shared by photoSprites and dateTimes, so dateTimes needs at least as many
    /// entries as there are photos.
    /// </summary>
    private int photoIndex;

    private void Start()
    {
        backButton.onClick.AddListener(RequestReturnToDesktop);
        incrementPhotoButton.onClick.AddListener(IncreasePPPhotoIndex);
        decrementPhotoButton.onClick.AddListener(DecreasePPPhotoIndex);
    }

    public override void OpenPage(string detectiveName)
    {
        // An empty list leaves the previous image and time text in place, and the counter reads
        // "0/0".
        if (photoManager.photoSprites.Count > 0)
        {
            displayImage.sprite = photoManager.photoSprites[0];
            timeText.text = photoManager.dateTimes[0];
        }

        detectiveNameText.text = detectiveName;
        photoIndex = 0;
        photoIndexText.text = string.Format("{0}/{1}", photoManager.photoSprites.Count > 0 ? photoIndex + 1 : 0, photoManager.photoSprites.Count);
    }

    public void IncreasePPPhotoIndex()
    {
        // Example: with 4 photos the index rises from 0 to 3 and stops, showing "4/4".
        if (photoManager.photoSprites.Count > 1 && photoIndex < photoManager.photoSprites.Count - 1)
        {
            photoIndex++;
            displayImage.sprite = photoManager.photoSprites[photoIndex];
            timeText.text = photoManager.dateTimes[photoIndex];

            photoIndexText.text = string.Format("{0}/{1}", photoIndex + 1, photoManager.photoSprites.Count);
        }
    }
    public void DecreasePPPhotoIndex()
    {
        // Stops at index 0, so the counter never goes below "1/N".
        if (photoManager.photoSprites.Count > 1 && photoIndex > 0)
        {
            photoIndex--;
            displayImage.sprite = photoManager.photoSprites[photoIndex];
            timeText.text = photoManager.dateTimes[photoIndex];

            photoIndexText.text = string.Format("{0}/{1}", photoIndex + 1, photoManager.photoSprites.Count);
        }
    }
}
