/*
 * Puts text into a TextMeshPro, a TextMeshProUGUI or both on this object, taken from an
 * ActivityText, a translation key, a plain string or the object's name. OnEnable fills in missing
 * component references and, if setOnEnable is true, writes the text at once; Start repeats the
 * lookup with GetComponent.
 */
using TMPro;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;

public class SetText : MonoBehaviour
{
    [SerializeField]
    private ActivityText activityText;

    [SerializeField]
    private bool setOnEnable = true;

    [SerializeField]
    private TextMeshPro textmeshToSet;

    [SerializeField]
    private TextMeshProUGUI textmeshUGUIToSet;

    private void Start()
    {
        if (textmeshToSet == null)
        {
            textmeshToSet = GetComponent<TextMeshPro>();
        }

        if (textmeshUGUIToSet == null)
        {
            textmeshUGUIToSet = GetComponent<TextMeshProUGUI>();
        }
    }

    [Button]
    public void Set()
    {
        if (textmeshToSet != null)
        {
            if (activityText == null)
            {
                textmeshToSet.text = name;
            }

            else if (string.IsNullOrEmpty(activityText.translationKey))
            {
                textmeshToSet.text = activityText.text;
            }

            else
            {
                VXRLTranslationHandler.Translate(textmeshToSet, activityText.translationKey);
            }
        }

        if (textmeshUGUIToSet != null)
        {
            if (activityText == null)
            {
                textmeshUGUIToSet.text = name;
            }

            else if (string.IsNullOrEmpty(activityText.translationKey))
            {
                textmeshUGUIToSet.text = activityText.text;
            }

            else
            {
                VXRLTranslationHandler.Translate(textmeshUGUIToSet, activityText.translationKey);
            }
        }
    }

    /// <summary>
    /// Keeps the ActivityText, so later enables with setOnEnable show it too.
    /// </summary>
    public void Set(ActivityText text)
    {
        activityText = text;
        Set();
    }

    /// <summary>
    /// Writes the string as given and leaves activityText alone, so the next enable with
    /// setOnEnable overwrites it.
    /// </summary>
    public void Set(string _text)
    {
        if (textmeshToSet != null)
        {
            textmeshToSet.text = _text;
        }

        if (textmeshUGUIToSet != null)
        {
            textmeshUGUIToSet.text = _text;
        }
    }

    public void Translate(string translationKey)
    {
        if (textmeshToSet != null)
        {
            VXRLTranslationHandler.Translate(textmeshToSet, translationKey);
        }

        if (textmeshUGUIToSet != null)
        {
            VXRLTranslationHandler.Translate(textmeshUGUIToSet, translationKey);
        }

    }

    [ExecuteAlways]
    private void OnEnable()
    {  
        // Fills references that are still null from the components on this object.
        // OnEnable runs before Start.
        if (textmeshToSet == null) TryGetComponent(out textmeshToSet);
        if (textmeshUGUIToSet == null) TryGetComponent(out textmeshUGUIToSet);

        // Runs after the lookup above, so Set sees the components found there.
        if (setOnEnable) Set();
    }
}
