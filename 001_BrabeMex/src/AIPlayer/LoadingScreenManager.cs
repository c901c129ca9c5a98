/*
 * Drives one loading overlay: showing it with a message, replacing the message, and hiding or
 * resetting it. The active state of loadingScreen is what IsLoadingScreenVisible reports.
 */
using UnityEngine;
using TMPro;
using EstradaUnity.NexusAPI.NexusClasses;

namespace AIPlayer
{

    public class LoadingScreenManager : MonoBehaviour
    {
        [Header("Loading References")]
        public GameObject loadingScreen;
        public TextMeshProUGUI loadingMessage;



        // Singleton instance
        public static LoadingScreenManager Instance { get; private set; }
        public bool IsLoadingScreenVisible => loadingScreen != null && loadingScreen.activeSelf;

        /// <summary>
        /// Unlike the other managers, this assigns Instance in Awake, so it is set before any Start
        /// runs.
        /// </summary>
        private void Awake()
        {
            // Singleton pattern to ensure only one instance exists
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }

        public void ShowLoadingMessage(string _loadingMessage)
        {
            // Callers may repeat this while the screen is already up, and only the text changes.
            if(!loadingScreen.activeSelf)
            {
                loadingScreen.SetActive(true);
            }
            loadingMessage.text = _loadingMessage;
        }

        /// <summary>
        /// details is ignored, and the screen is not activated. The message only appears if the
        /// overlay is already visible.
        /// </summary>
        public void ShowErrorMessage(string message, string details)
        {
            loadingMessage.text = message;
        }

        public void DeactivateLoadingScreen()
        {
            loadingScreen.SetActive(false);
        }

        public void ResetLoading()
        {
            loadingMessage.text = "";
            DeactivateLoadingScreen();
        }
    }
}
