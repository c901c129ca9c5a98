using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One checklist row; clicking toggles it and writes the state into its data asset.
/// </summary>
public class ReportableEntry : MonoBehaviour
{

    #region Refs

    [SerializeField] private Image entryIcon;
    [SerializeField] private TextMeshProUGUI entryText;
    [SerializeField] private Button button;

    [SerializeField] private Image addStatusIcon;

    [SerializeField] private Sprite notYetAddedSprite;
    [SerializeField] private Sprite addedSprite;
    [SerializeField] private LeanTweenType iconRotateTweenType;

    [SerializeField] private Color sideIconDefaultColor;
    [SerializeField] private Color sideIconAddedColor;

    [HideInInspector] public bool isSelected;
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color unSelectedColor;

    [HideInInspector] public ReportableEntrySO entrySO;
    public bool isInitialized { get; private set; }

    private VXRLTranslation reportEntryTranslation;

    #endregion

    #region Action

    public OnAddReportEntryDelegate OnAddReportEntry;
    public delegate void OnAddReportEntryDelegate(ReportableEntry entry);

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        button.onClick.AddListener(OnClickEntry);
    }

    public void InitializeEntry(Sprite incomingSprite, string incomingText, ReportableEntrySO entrySO)
    {
        //setup the initial sprite and the translated text
        entryIcon.sprite = incomingSprite;

        string translationKey = entrySO.GetTranslationKey();
        reportEntryTranslation = new VXRLTranslation(translationKey);
        VXRLTranslationHandler.TranslateImmediate(entryText, reportEntryTranslation);

        VXRLTranslateOnEvent translateOnEvent = entryText.GetComponent<VXRLTranslateOnEvent>();
        // Only the first translation slot of the text component gets the key, and it must exist.
        translateOnEvent.tmpTranslations[0].translation.Key = translationKey;
        translateOnEvent.Translate();

        //make sure to store this so we can populate the correct data when sending over the tablet
        this.entrySO = entrySO;
        
        isInitialized = true;
    }

    private IEnumerator LogFailedEntryNextFrame(string title, string key, TMP_Text text)
    {
        yield return null;
        Debug.LogError("[FAILED ENTRY - NEXT FRAME]\nTitle: '" + title + "'\nKey: '" + key + "'\nTMP text: '" + text.text + "'", text.gameObject);
    }

    private string GetCharacterDebugString(string value)
    {
        if (value == null)
        {
            return "<null>";
        }

        return string.Join(" ", value.Select(c => string.Format("'{0}'(U+{1:X4})", c, (int)c)));
    }

    private void OnClickEntry()
    {
        isSelected = !isSelected;

        button.targetGraphic.color = isSelected ? selectedColor : unSelectedColor;

        //we just "selected" the entry meaning that we went there before
        if (isSelected)
        {
            // Clicks are blocked until the spin tween ends, so the icon cannot be re-toggled
            // halfway.
            button.interactable = false;

            //notify listeners who may have wanted to hear
            OnAddReportEntry?.Invoke(this);

            //swap the icon to reflect that we've already added this report, and rotate it along thw forward access to effectively simulate spinning to completion
            addStatusIcon.sprite = addedSprite;
            LeanTween.cancel(addStatusIcon.gameObject);
            // The rotation is reset to zero at the end so the icon always rests upright.
            LeanTween.rotateAroundLocal(addStatusIcon.gameObject, Vector3.forward, 360f, 0.3f).setOnComplete(delegate { addStatusIcon.rectTransform.localEulerAngles = Vector3.zero; addStatusIcon.color = sideIconAddedColor; WaitThenEnableButton(); });
            
            entrySO.isReported = true;
        }
        //else just swap the artwork back and don't tween
        else
        {
            addStatusIcon.color = sideIconDefaultColor;
            addStatusIcon.sprite = notYetAddedSprite;
            entrySO.isReported = false;          
        }
    }

    void WaitThenEnableButton()
    {
        button.interactable = true;
    }

    /// <summary>
    /// Sets the look only; the data asset and listeners are not touched, used when restoring a
    /// synced state.
    /// </summary>
    public void ForceSelectEntry()
    {
        isSelected = true;
        addStatusIcon.color = sideIconAddedColor;
        addStatusIcon.sprite = addedSprite;
        button.targetGraphic.color = selectedColor;
        button.interactable = true;

    }

    public void ForceDeselectEntry()
    {
        isSelected = false;
        addStatusIcon.color = sideIconDefaultColor;
        addStatusIcon.sprite = notYetAddedSprite;
        button.targetGraphic.color = unSelectedColor;
        button.interactable = true;

    }

    public Vector3 testVector = new Vector3(0f, 0f, 360f);

}
