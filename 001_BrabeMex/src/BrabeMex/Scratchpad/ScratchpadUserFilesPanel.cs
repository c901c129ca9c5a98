/*
 * Lists the logged-in account's image user files as buttons that add the chosen image to a
 * scratchpad sheet. Opening the panel reloads only when no listing is active; a reload refreshes
 * the account's file list, destroys the active listings, instantiates one listing per usable
 * image, then shows either the list or the empty-state object. A flag keeps reloads from
 * overlapping, and the loading indicator and refresh button are toggled around each one.
 */
namespace BrabeMex.Scratchpad
{
    using System.Threading.Tasks;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using BrabeMex.Startup;

    public class ScratchpadUserFileListing : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI label;

        /// <summary>
        /// Adds a listener rather than replacing existing ones; CreateListing binds each fresh
        /// instance once.
        /// </summary>
        public void Bind(string fileName, UnityAction onClick)
        {
            if (label != null) label.text = fileName;
            if (button != null) button.onClick.AddListener(onClick);
        }
    }

    public class ScratchpadUserFilesPanel : MonoBehaviour
    {
        [SerializeField] private ScratchpadSheet sheet;
        [SerializeField] private ScratchpadUserFileListing listingPrefab;
        [SerializeField] private GameObject scrollView;
        [SerializeField] private RectTransform listingContent;
        [SerializeField] private GameObject noFiles;
        [SerializeField] private GameObject loading;
        [SerializeField] private Button refreshButton;

        /// <summary>
        /// Stays set across the reload's awaits, so a second ReloadFiles call during that time
        /// returns immediately.
        /// </summary>
        private bool _reloading;

        /// <summary>
        /// Only active children count, so inactive objects under listingContent do not stop the
        /// first load.
        /// </summary>
        public void OnOpened()
        {
            if (!HasActiveListings()) ReloadFiles();
        }

        /// <summary>
        /// async void, so exceptions do not reach a caller; the finally block still clears
        /// _reloading, re-enables the button and hides the loading indicator on any outcome.
        /// </summary>
        public async void ReloadFiles()
        {
            if (_reloading) return;
            _reloading = true;
            if (refreshButton) refreshButton.interactable = false;
            SetLoading(true);

            try
            {
                if (VXRAccount.Instance != null)
                {
                    // Awaited first so PopulateFileList reads the refreshed UserFiles.
                    await VXRAccount.Instance.FetchFilesFromNexus(false);
                }

                await PopulateFileList();
            }
            finally
            {
                _reloading = false;
                if (refreshButton) refreshButton.interactable = true;
                SetLoading(false);
            }
        }

        private bool HasActiveListings()
        {
            if (listingContent == null) return false;
            for (int i = 0; i < listingContent.childCount; i++)
                if (listingContent.GetChild(i).gameObject.activeSelf) return true;
            return false;
        }

        private async Task PopulateFileList()
        {
            if (VXRAccount.Instance == null || !VXRAccount.Instance.IsLoggedIn)
            {
                ShowResults(0);
                return;
            }

            ClearActiveListings();
            int results = 0;
            foreach (var file in VXRAccount.Instance.UserFiles)
            {
                if (file == null) continue;
                // Keeps MIME types containing "image" except GIFs; a file with no MIME type is
                // skipped.
                if (string.IsNullOrEmpty(file.mime_type) ||
                    !file.mime_type.Contains("image") || file.mime_type.Contains("image/gif"))
                    continue;

                // URLs are awaited one file at a time, so listings appear in UserFiles order;
                // files without a URL are left out of the count.
                string url = await file.GetURL();
                if (string.IsNullOrEmpty(url)) continue;

                CreateListing(file.name, url);
                results++;
            }

            // Waits one frame, by which point the objects passed to Destroy in ClearActiveListings
            // have been removed.
            await Awaitable.NextFrameAsync();
            ShowResults(results);
        }

        private void ClearActiveListings()
        {
            if (listingContent == null) return;
            // Walks children from the last index down and destroys only active ones, leaving
            // inactive children in place.
            for (int i = listingContent.childCount - 1; i >= 0; i--)
            {
                GameObject child = listingContent.GetChild(i).gameObject;
                if (child.activeSelf) Destroy(child);
            }
        }

        private void CreateListing(string fileName, string url)
        {
            if (listingPrefab == null || listingContent == null || sheet == null) return;

            ScratchpadUserFileListing listing = Instantiate(listingPrefab, listingContent);
            listing.gameObject.SetActive(true);
            // The lambda captures this listing's url, so each button adds its own image.
            listing.Bind(fileName, () => sheet.AddImage(url));
        }

        /// <summary>
        /// Turning loading on hides both result views; turning it off only hides the indicator and
        /// leaves the views to ShowResults.
        /// </summary>
        private void SetLoading(bool on)
        {
            if (loading) loading.SetActive(on);
            if (!on) return;
            if (scrollView) scrollView.SetActive(false);
            if (noFiles) noFiles.SetActive(false);
        }

        private void ShowResults(int results)
        {
            if (loading) loading.SetActive(false);
            bool has = results > 0;
            if (noFiles) noFiles.SetActive(!has);
            if (scrollView) scrollView.SetActive(has);
        }
    }
}
