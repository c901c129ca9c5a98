using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List entry for one marked raycastable; it is set up, coloured after grading, and reset so the
/// same object can be reused.
/// </summary>
public class FSRaycastableUIEntry : MonoBehaviour
{
    //has to be defined the same in FSRaycastable.cs
    #region Colors

    private Color correctColor = new Color(85.0f / 255.0f, 191.0f / 255.0f, 75.0f / 255, 1.0f);
    private Color incorrectColor = new Color(234.0f / 255.0f, 104.0f / 255.0f, 83.0f / 255.0f, 1.0f);

    #endregion

    /// <summary>
    /// Receives the entry being removed, so one handler can serve every entry in the list.
    /// </summary>
    public delegate void FSRaycastableRemoveDelegate(FSRaycastableUIEntry entry);

    public FSRaycastableRemoveDelegate OnRemove;
    [HideInInspector] public FSRaycastableSO raycastableSO;

    private bool isInitialized;

    [SerializeField] private Button removeButton;
    [SerializeField] private Image icon;
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI label;

    private const string LocalizationPrefix = "fire_safety_raycastable_";
    private Color originalColor;

    public bool IsInitialized => isInitialized;

    void Start()
    {
        removeButton.onClick.AddListener(RemoveMyself);
    }

    /// <summary>
    /// Must run before RemoveMyself, since originalColor is only cached here; a later call after
    /// grading would cache the graded colour.
    /// </summary>
    public void InitializeMyself(Sprite raycastableSprite, string raycastableName)
    {
        // cache original color so that we can restore color after recycling the object
        originalColor = background.color;

        // set UI
        icon.sprite = raycastableSprite;

        // Build the translation key and translate with fallback
        string translationKey = GetLocalizationKey(raycastableName);
        Debug.Log($"FSRaycastableUIEntry: name='{raycastableName}', key='{translationKey}'");
        // The key is "fire_safety_raycastable_" plus the sanitized name.
        string translatedText = VXRLTranslationHandler.Translate(translationKey);
        Debug.Log($"FSRaycastableUIEntry: translated='{translatedText}'");
        label.text = translatedText;

        // we are done, so wan can tell that the objects have been set up
        isInitialized = true;
    }

    private string GetLocalizationKey(string raycastableName)
    {
        // Convert object name to localization key
        string sanitizedName = VXRLTranslationDatabase.SanitizeKey(raycastableName);
        return LocalizationPrefix + sanitizedName;
    }

    /// <summary>
    /// Leaves the background colour alone; RemoveMyself restores it separately.
    /// </summary>
    private void UnInitializeMyself()
    {
        // revert initialize flag
        isInitialized = false;

        // reset UI fields
        label.text = "";
        icon.sprite = null;
    }

    public void RemoveMyself()
    {
        UnInitializeMyself();

        // Restores the colour cached in InitializeMyself so a recycled entry does not keep its
        // graded colour.
        background.color = originalColor;

        // call back
        OnRemove?.Invoke(this);
    }

    /// <summary>
    /// Needs raycastableSO set before grading; green marks a real fire hazard and red marks a wrong
    /// pick.
    /// </summary>
    public void SetBackgroundForCorrection()
    {
        if (raycastableSO.correctFireHazard)
        {
            background.color = correctColor;
            return;
        }
        else
        {
            background.color = incorrectColor;
        }
    }
}
