/*
 * Drives one answer toggle in a question UI. Init stores the question settings and answer index
 * once, activates the object and refreshes the label and toggle state. Each later enable refreshes
 * again, so the toggle reflects the stored user selection. Reset restores the toggle's original
 * highlight colour, re-enables it and clears it, and isCorrect reads the answer at this index from
 * the settings.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnswerUI : MonoBehaviour
{
    private bool initialized = false;
    [SerializeField] private int index;
    [HideInInspector] private QuestionSettings questionSettings;
    [HideInInspector] private Color defaultHighlight;

    public Toggle toggle;
    [SerializeField] private TextMeshProUGUI text;

    public int Index
    {
        get => index;
        set => index = value;
    }
    public QuestionSettings QuestionSettings
    {
        get => questionSettings;
        set => questionSettings = value;
    }

    /// <summary>
    /// False when settings or answers are null, the index is outside the list, the entry is null,
    /// or the answer is not marked correct.
    /// </summary>
    public bool isCorrect => questionSettings?.Answers is List<Answer> answers &&
                                        index >= 0 && 
                                        index < answers.Count && 
                                        answers[index] is Answer answer &&
                                        answer.isCorrectAnswer;

    /// <summary>
    /// One-shot: a second call returns false and keeps the first settings and index.
    /// </summary>
    public bool Init(QuestionSettings questionSettings, int index)
    {
        if (initialized) return false;

        this.questionSettings = questionSettings;
        this.index = index;
        initialized = true;
        gameObject.SetActive(true);

        Refresh();
        return true;
    }

    /// <summary>
    /// Caches the toggle graphic's starting colour so Reset can put it back later.
    /// </summary>
    void Awake()
    {
        if (toggle != null && toggle.graphic != null)
        {
            defaultHighlight = toggle.graphic.color;
        }
    }

    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        // Does nothing before Init, so an OnEnable that runs before Init leaves the text and
        // toggle untouched.
        if (!initialized || questionSettings == null) return;

        VXRLTranslationHandler.Translate(text, questionSettings.GetAnswerTranslation(index));

        if (toggle != null)
            toggle.isOn = questionSettings.GetUserSelection(index);
    }

    public void Reset()
    {
        if (toggle == null) return;

        if (toggle.graphic != null)
            toggle.graphic.color = defaultHighlight;

        toggle.interactable = true;
        toggle.isOn = false;
    }
}
