/*
 * Shows one quiz question and its answer toggles. Awake clones the answer template once per answer
 * of the serialized question and routes each toggle change to SelectAnswer. SelectAnswer records
 * the choice, enables a confirm button on the quiz manager or the single-question display, and,
 * when only one answer is allowed, unticks the others. Init binds the question and its dialogue,
 * and subscribes to its available and abandon events, which show and hide the object.
 * ConfirmSelectedAnswers colors the result, locks the toggles and marks the question confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class QuestionUI : MonoBehaviour
{
    [SerializeField] private bool singleQuestion = false;
    [HideInInspector] public TaskQuestionDisplay questionDisplay;

    [SerializeField] private GameTask question;
    [SerializeField] TextMeshProUGUI questionText;
    [SerializeField] TextMeshProUGUI questionTitle;
    Dialogue dialogue;

    [HideInInspector] public VelretorQuizManager quizManager;
    [HideInInspector] public List<AnswerUI> answerUIs;
    bool initialized = false;

    QuestionSettings questionRef;
    [SerializeField] AnswerUI answerTemplate;
    bool QuestionComplete;
    /// <summary>
    /// A single-question view shows the explanation; inside a quiz, the description is shown.
    /// </summary>
    Field.Attribute DialogueAttribute => singleQuestion ? Field.Attribute.Explanation : Field.Attribute.Description;

    public GameTask Question
    {
        get => question;
        set
        {
            // Setting the same task again keeps the current dialogue. A new task reloads it from
            // the DialogueAttribute field, or sets null when the field is absent.
            if (question == value)
                return;
            question = value;
            dialogue = question?.GetField<DialogueField>(DialogueAttribute)?.value;
        }
    }

    /// <summary>
    /// More than one correct answer allows several ticks. A missing QuestionSettings compares as
    /// false.
    /// </summary>
    public bool MultiAnswerAllowed => Question?.GetTaskComponent<QuestionSettings>()?.NumberOfCorrectAnswers > 1;
    public Dialogue Dialogue => dialogue;
    public string QuestionText => Dialogue?.text ?? string.Empty;
    public AudioClip QuestionAudio => Dialogue?.clip;

    public void SetEnable(bool val)
    {
        enabled = val;
    }

    public void Disable(GameTask task)
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the serialized question, not the one passed to Init, and returns early without one,
    /// which leaves answerUIs unset.
    /// </summary>
    public void Awake()
    {
        if (question == null)
            return;

        answerUIs = new List<AnswerUI>();
        
        QuestionSettings qs;
        if (!question.GetTaskComponent<QuestionSettings>(out qs))
            return;

        var answersClone = qs.Answers;
        for (int i = 0; i < answersClone.Count; i++)
        {
            // Clones go under the template's parent so they join the same layout.
            var inst = Instantiate(answerTemplate.gameObject, answerTemplate.transform.parent, false);
            AnswerUI answerUI = inst.GetComponent<AnswerUI>();
            answerUI.Init(qs, i);
            answerUIs.Add(answerUI);

            // The lambda captures this iteration's answerUI; the new value is read back from the
            // toggle inside SelectAnswer.
            answerUI.toggle.onValueChanged.AddListener((bool a) =>
            {
                SelectAnswer(answerUI);
            });
        }
    }

    public void Enable(GameTask task)
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Removes the handlers that Init added.
    /// </summary>
    void OnDestroy()
    {
        if (question == null)
            return;

        question.OnAvailable -= Enable;
        question.OnAbandon -= Disable;
    }

    void OnEnable()
    {
        RefreshLocalizedText();

        // Question audio plays on every enable, which includes each time the question becomes
        // available.
        if (quizManager)
            quizManager.PlayQuestionAudio();
    }

    void RefreshLocalizedText()
    {
        if (question == null)
            return;

        VXRLTranslationHandler.Translate(questionTitle, question.GetTitleTranslation());
        VXRLTranslationHandler.Translate(questionText, question.GetFieldTranslation(DialogueAttribute));
    }

    public bool Init(GameTask question)
    {
        if (initialized)
            return false;

        questionRef = question.GetTaskComponent<QuestionSettings>();
        Debug.Log(question.data.Title);
        Question = question;
        question.OnAbandon += Disable;
        question.OnAvailable += Enable;
        initialized = true;

        // When inactive, OnEnable refreshes the text later.
        if (isActiveAndEnabled)
            RefreshLocalizedText();
        return true;
    }

    /// <summary>
    /// Runs for every toggle change, including the unticks made below, which re-enter it with isOn
    /// false and so remove those indices from the user answers. questionRef comes from Init, so
    /// Init must run before any toggle changes.
    /// </summary>
    public void SelectAnswer(AnswerUI selectedAnswer)
    {
        if (!singleQuestion)
            quizManager.EnableConfirmButton();
        else
            questionDisplay.EnableConfirmButton();

        questionRef.AddToUserAnswers(selectedAnswer.Index, selectedAnswer.toggle.isOn);

        // Once the question is confirmed, QuestionComplete skips this clearing.
        if (selectedAnswer.toggle.isOn && !MultiAnswerAllowed && !QuestionComplete)
        {
            foreach (AnswerUI answerUI in answerUIs)
            {
                if (answerUI.Index != selectedAnswer.Index)
                {
                    answerUI.toggle.isOn = false;
                }
            }
        }
    }
    
    public void ConfirmSelectedAnswers()
    {
        bool passed = true;
        QuestionComplete = true;
        foreach (AnswerUI answerUI in answerUIs)
        {
            if (answerUI.toggle.isOn == true && !answerUI.isCorrect)
            {
                answerUI.toggle.graphic.color = new Color(220, 0, 0);
                passed = false;
            }
            else if (answerUI.isCorrect)
            {
                answerUI.toggle.graphic.color = new Color(0, 220, 0);
                // Correct answers are ticked without firing onValueChanged, so the recorded user
                // answers stay as the user left them.
                answerUI.toggle.SetIsOnWithoutNotify(true);
            }
            answerUI.toggle.interactable = false;
        }

        if (!singleQuestion)
            quizManager.DisableConfirmButton();
        else
            questionDisplay.DisableConfirmButton(passed);

        questionRef.IsConfirmed = true;
    }

    /// <summary>
    /// Clears the confirmed flag so single-answer unticking works again, then resets each answer
    /// UI.
    /// </summary>
    public void ResetQuestions()
    {
        QuestionComplete = false;
        foreach (AnswerUI answerUI in answerUIs)
        {
            answerUI.Reset();
        }
    }
}
