/*
 * Shows one offline-downloaded module file as a list row with its name and translated expiry text,
 * and deletes that file when the row's button is clicked.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OfflineDownloadItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI displayNameText;

    [SerializeField]
    private TextMeshProUGUI expirationText;

    [SerializeField]
    private Button deleteButton;

    private string _filePath;
    private OfflineDownloadHandlerBase _handler;

    public void Setup(string moduleName, VXRLTranslation expirationDisplay, string filePath, OfflineDownloadHandlerBase handler)
    {
        _filePath = filePath;
        _handler = handler;

        if (displayNameText)
        { 
            displayNameText.text = moduleName ?? "";
        }

        if (expirationText)
        {
            VXRLTranslationHandler.TranslateImmediate(expirationText, expirationDisplay, new VXRLTranslation[0]{});
        }

        if (deleteButton)
        {
            // Clearing listeners first lets the same row be set up again without stacking several
            // delete handlers.
            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(OnDeleteClicked);
        }
    }

    void OnDeleteClicked()
    {
        // A missing or already-removed file makes the click a no-op, with no refresh either.
        if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
        {
            return;
        }

        try
        {
            // With a handler, deletion goes through it and the downloads window is rebuilt
            // afterwards; without one, the file is deleted directly and nothing is refreshed.
            if (_handler)
            {
                _handler.DeleteOfflineArtifact(_filePath);
            }
            else
            {
                File.Delete(_filePath);
            }

            if (_handler)
            {
                _handler.RefreshOfflineDownloadsWindow();
            }
        }
        catch (System.Exception ex)
        {
            // Errors from deleting or refreshing are logged instead of propagating out of the
            // click handler.
            Debug.LogError($"Failed to delete offline module file {_filePath}: {ex.Message}");
        }
    }
}
