/*
 * Binds one question of a named quiz to scene text objects and per-answer slots, toggling picked
 * answers and passing them to QuizManager on submit. OnQuizStart runs on QuizManager's start
 * events for a matching quizId. It stores the manager, reads its sync flag, fills question and
 * answer text and clears picks, and selecting, scoring and explanations need it to have run. When
 * sync is on, selection and reset go out as buffered Photon telegrams and take effect in the
 * handlers registered by LazyRegister, on every client including the sender. Attempts and score
 * labels keep their first-seen text as a template whose tags are replaced each time they are
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using NaughtyAttributes;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.QuizSystem;
using Debug = UnityEngine.Debug;

/// <summary>
/// Inspector-set slot for one answer: where its text is shown and which events fire as it is ticked
/// or unticked. Slot i maps to answer i of the question.
/// </summary>
[Serializable]
public class QuizAnswerSet
{
    /// <summary>
    /// True while this answer is ticked. It is kept in step with whether its index is in the pick
    /// set, and DisplayAnswers reads it to choose which explanations to show.
    /// </summary>
    public bool state;
    [Tooltip("The answer populates here for 2D text")]
    public TextMeshProUGUI answerText2D;
    [Tooltip("The answer populates here for 3D text")]
    public TextMeshPro answerText3D;
    [Tooltip("The answer populates here for basic text")]
    public Text answerText;

    [Tooltip("Fire an Event when the answer is 'ticked'")]
    public UnityEvent stateTrue;
    [Tooltip("Fire an Event when the answer is 'unticked'")]
    public UnityEvent stateFalse;
    /// <summary>
    /// These two fire only when the answer is ticked, right after stateTrue, chosen by the answer's
    /// isCorrect flag in the synced quiz data. Unticking fires stateFalse alone.
    /// </summary>
    [Tooltip("Fire an Event when the answer is selected and correct")]
    public UnityEvent stateCorrect;
    [Tooltip("Fire an Event when the answer is selected and incorrect")]
    public UnityEvent stateIncorrect;
}

public class ActionBasedQuizQuestion : MonoBehaviourPun, ILazyTelegram
{
    [HideInInspector] public bool QuestionComplete = false;
    /// <summary>
    /// Must equal the quizId of the QuizManager whose start events should drive this question;
    /// events from other managers are ignored.
    /// </summary>
    public string quizId;
    /// <summary>
    /// Index into CurrentQuizSynced.questions, read on every quiz start, select, score display and
    /// submit.
    /// </summary>
    public int questionIndex;

    [Header("Display the Question Text")]
    public Text[] questionText;
    public TextMeshProUGUI[] questionText2D;
    public TextMeshPro[] questionText3D;

    [Header("Display the Answer Text")]
    public Text[] answerText;
    public TextMeshProUGUI[] answerText2D;
    public TextMeshPro[] answerText3D;

    [Header("Display the Score Text, replacing tags with the numbers")]
    public string awardedScoreTag = "[SCORE_AWARDED]";
    public string possibleScoreTag = "[SCORE_MAX]";
    public string currentScoreTag = "[SCORE_CURRENT]";
    public string totalScoreTag = "[SCORE_TOTAL]";
    public Text[] scoreText;
    public TextMeshProUGUI[] scoreText2D;
    public TextMeshPro[] scoreText3D;

    [Header("Display the Attempts Text, replacing tags with the numbers")]
    public string attemptsTag = "[ATTEMPTS_REMAINING]";
    public Text[] attemptsText;
    public TextMeshProUGUI[] attemptsText2D;
    public TextMeshPro[] attemptsText3D;
    /// <summary>
    /// Templates captured from the labels the first time attempts or score are shown. Later calls
    /// replace tags in these, not in the label's current text, so the numbers can be refreshed any
    /// number of times.
    /// </summary>
    private string[] originalAttemptsText;
    private string[] originalAttemptsText2D;
    private string[] originalAttemptsText3D;
    private string[] originalScoreText;
    private string[] originalScoreText2D;
    private string[] originalScoreText3D;

    [Header("Perform functions on Submit")]
    public bool displayAnswersOnSubmit;
    public bool displayAttemptsOnSubmit;

    [Header("Select an answer to select using the button below.")]
    public int editorSelectValue;

    public QuizAnswerSet[] quizAnswers;

    /// <summary>
    /// Indices of the answers currently ticked. Picking the same index a second time removes it,
    /// and this set is what Submit and DisplayScore pass to QuizManager.
    /// </summary>
    private readonly HashSet<int> _answers = new();

    /// <summary>
    /// Raised by DisplayAttempts when the manager reports no attempts left, the question done, or
    /// the question partly correct.
    /// </summary>
    public UnityEvent QuestionCompleteEvent;

    public QuizImageHandler optionalImageHandler;

    /// <summary>
    /// Inspector buttons, drawn by NaughtyAttributes, for trying selection and submit in the
    /// editor.
    /// </summary>
    [Button]
    public void ManuallySelectAnswer()
    {
        SelectAnswer(editorSelectValue);
    }
    
    [Button]
    public void ManuallySubmit()
    {
        Submit();
    }

    /// <summary>
    /// Sends the ticked indices for this question to QuizManager, then refreshes explanations and
    /// attempts if the flags below are set. The picks are not cleared here, so a later submit sends
    /// the same set unless answers are toggled.
    /// </summary>
    public void Submit()
    {
        Debug.Log("QUIZ " + quizId + " SUBMITTED QUESTION " + questionIndex);
        QuizManager.SubmitAnswer(quizId, questionIndex, _answers.ToArray());

        if (displayAnswersOnSubmit)
        {
            DisplayAnswers();
        }

        if (displayAttemptsOnSubmit)
        {
            DisplayAttempts();
        }
    }

    /// <summary>
    /// Receives the "AnswerSelectNetworked" telegram. The work runs in a coroutine so that a
    /// message arriving before the quiz starts, such as a buffered replay, waits for it.
    /// </summary>
    void OnNetworkSelect(int answer)
    {
        StartCoroutine(DelayedNetworkQuestionSelect(answer));
    }

    IEnumerator DelayedNetworkQuestionSelect(int answer)
    {
        // Fetched before waiting, so an index beyond quizAnswers fails at once rather than after
        // the quiz starts.
        QuizAnswerSet targetAnswer = quizAnswers[answer];

        // quizManager is assigned only in OnQuizStart, so this loop checks every frame until that
        // handler has run and the manager reports HasStarted.
        while (!quizManager || !quizManager.HasStarted)
        {
            yield return null;
        }

        bool isCorrect = quizManager.CurrentQuizSynced.questions[questionIndex].answers[answer].isCorrect;


        // Toggle: picking 2 and then 2 again gives {2} with stateTrue plus a correctness event,
        // then {} with stateFalse.
        if (!_answers.Contains(answer))
        {
            _answers.Add(answer);
        
            targetAnswer.state = true;
            targetAnswer.stateTrue.Invoke();
            if (isCorrect) targetAnswer.stateCorrect.Invoke();
            if (!isCorrect) targetAnswer.stateIncorrect.Invoke();
        
        
            Debug.Log("SELECT NETWORKED ANSWER: " + answer + " ON QUESTION: " + questionIndex);
        }
        else
        {
            _answers.Remove(answer);
        
            targetAnswer.state = false;
            targetAnswer.stateFalse.Invoke();
        
        
            Debug.Log("DESELECT NETWORKED ANSWER: " + answer + " ON QUESTION: " + questionIndex);
        }
    }

    /// <summary>
    /// Called by the telegram system. The two names must match the ones sent by SelectAnswer and
    /// ResetQuestion, and both are registered against this object's photonView.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("AnswerSelectNetworked", photonView, new Action<int>(OnNetworkSelect));
        Telegram.Register("AnswerResetNetworked", photonView, new Action(ResetQuestionNetworked));
    }

    /// <summary>
    /// Entry point for UI or inspector picks. With sync on, the pick is only sent as a buffered
    /// message to all clients, this one included, and the toggle happens when it comes back through
    /// OnNetworkSelect; otherwise it toggles here at once.
    /// </summary>
    public void SelectAnswer(int answer)
    {
        if (netSync)
        {
            photonView.SendTelegram("AnswerSelectNetworked", RpcTarget.AllBuffered, answer);
            return;
        }

        // The local path reads quizManager without waiting, so it needs OnQuizStart to have run
        // for this quiz.
        QuizAnswerSet targetAnswer = quizAnswers[answer];

        bool isCorrect = quizManager.CurrentQuizSynced.questions[questionIndex].answers[answer].isCorrect;

        if (!_answers.Contains(answer))
        {
            _answers.Add(answer);
        
            targetAnswer.state = true;
            targetAnswer.stateTrue.Invoke();
            if (isCorrect) targetAnswer.stateCorrect.Invoke();
            if (!isCorrect) targetAnswer.stateIncorrect.Invoke();
        }
        else
        {
            _answers.Remove(answer);
        
            targetAnswer.state = false;
            targetAnswer.stateFalse.Invoke();
        }
    }

    /// <summary>
    /// Copied from the manager's sync flag in OnQuizStart. It is false until then, so calls made
    /// earlier take the local path.
    /// </summary>
    private bool netSync;

    /// <summary>
    /// Unticks every slot and fires stateFalse on each, including slots that were not ticked. With
    /// sync on it is broadcast instead and carried out by ResetQuestionNetworked on all clients.
    /// </summary>
    public void ResetQuestion()
    {
        if (netSync)
        {
            photonView.SendTelegram("AnswerResetNetworked", RpcTarget.AllBuffered);
            return;
        }
        
        // Removing every slot index empties _answers, since picks are only ever slot indices.
        for (int i = 0; i < quizAnswers.Length; i++)
        {
            _answers.Remove(i);
        
            quizAnswers[i].state = false;
            quizAnswers[i].stateFalse.Invoke();
        }
    }

    /// <summary>
    /// Only changes which question later calls read; the text on screen is refreshed at the next
    /// quiz start.
    /// </summary>
    public void SetQuestionIndex(int index)
    {
        questionIndex = index;
    }

    /// <summary>
    /// The same work as the local path of ResetQuestion, run on each client when the reset telegram
    /// arrives.
    /// </summary>
    void ResetQuestionNetworked()
    {
        for (int i = 0; i < quizAnswers.Length; i++)
        {
            _answers.Remove(i);

            quizAnswers[i].state = false;
            quizAnswers[i].stateFalse.Invoke();
        }
    }

    /// <summary>
    /// Start and late-start events share one handler. The subscription lasts only while the object
    /// is enabled, so a disabled question is not set up by starts that happen meanwhile.
    /// </summary>
    private void OnEnable()
    {
        QuizManager.QuizStartEvent += OnQuizStart;
        QuizManager.QuizLateStartEvent += OnQuizStart;
    }

    private void OnDisable()
    {
        QuizManager.QuizStartEvent -= OnQuizStart;
        QuizManager.QuizLateStartEvent -= OnQuizStart;
    }

    private QuizManager quizManager;

    /// <summary>
    /// Sets the question up for a new run of its quiz. The manager and sync flag are stored first,
    /// the image handler strips any image tag before the text is shown, and old picks are cleared
    /// before DisplayAttempts can raise the completion event.
    /// </summary>
    void OnQuizStart(QuizManager incomingQuizManager)
    {
        if (incomingQuizManager.quizId != quizId) return;

        quizManager = incomingQuizManager;

        // Read again on every start, so a change to the manager's sync flag between runs takes
        // effect at the next start.
        netSync = QuizManager.GetInstance(quizId).sync;

        string questionContent = incomingQuizManager.CurrentQuizSynced.questions[questionIndex].questionText;

        if (optionalImageHandler != null)
        {
            // Returns the text with any image tag removed and loads the picture in the background.
            questionContent = optionalImageHandler.HandleImage(questionContent); 
        }
        
        // Picks from any earlier run are dropped, and each ticked answer is unticked.
        _answers.Clear();
        foreach (QuizAnswerSet quizAnswer in quizAnswers)
        {
            // Only ticked slots fire stateFalse here, unlike ResetQuestion, which fires it on all
            // of them.
            if (!quizAnswer.state) continue;
            quizAnswer.state = false;
            quizAnswer.stateFalse.Invoke();
        }

        if (questionText.Length != 0)
        { 
            for (int j = 0; j < questionText.Length; j++)
            {
                if (questionText[j] == null)
                {
                    Debug.LogError("HEY! You didn't put a question text object in " + gameObject.name);
                }

                questionText[j].text = questionContent;
            }
        }

        if (questionText2D.Length != 0)
        {
            for (int j = 0; j < questionText2D.Length; j++)
            {
                if (questionText2D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put a question text object in " + gameObject.name);
                }

                questionText2D[j].text = questionContent;
            }
        }

        if (questionText3D.Length != 0)
        {
            for (int j = 0; j < questionText3D.Length; j++)
            {
                if (questionText3D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put a question text object in " + gameObject.name);
                }

                questionText3D[j].text = questionContent;
            }
        }

        // Attempts are shown at start so their labels match the manager straight away. The
        // completion event can fire here if the manager already counts the question as done or out
        // of attempts.
        PopulateAnswers(incomingQuizManager);

        DisplayAttempts();
    }

    /// <summary>
    /// Writes answer i's text into slot i and stops at whichever list is shorter: with 4 slots and
    /// 3 answers, slot 3 keeps whatever text it had.
    /// </summary>
    void PopulateAnswers(QuizManager quizManager)
    {
        for (int i = 0; i < this.quizAnswers.Length; i++)
        {
            if (i == quizManager.CurrentQuizSynced.questions[questionIndex].answers.Length) break;

            string answer = quizManager.CurrentQuizSynced.questions[questionIndex].answers[i].answer;

            if (quizAnswers[i].answerText)
            {
                quizAnswers[i].answerText.text = answer;
            }

            if (quizAnswers[i].answerText2D)
            {
                quizAnswers[i].answerText2D.text = answer;
            }

            if (quizAnswers[i].answerText3D)
            {
                quizAnswers[i].answerText3D.text = answer;
            }
        }

        // The shared answer labels are blanked here and filled with explanations later by
        // DisplayAnswers.
        if (this.answerText.Length != 0)
        {
            for (int j = 0; j < this.answerText.Length; j++)
            {
                if (this.answerText[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an answer text object in " + gameObject.name);
                }

                this.answerText[j].text = string.Empty;
            }
        }

        if (this.answerText2D.Length != 0)
        {
            for (int j = 0; j < this.answerText2D.Length; j++)
            {
                if (this.answerText2D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an answer text object in " + gameObject.name);
                }

                this.answerText2D[j].text = string.Empty;
            }
        }

        if (this.answerText3D.Length != 0)
        {
            for (int j = 0; j < this.answerText3D.Length; j++)
            {
                if (this.answerText3D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an answer text object in " + gameObject.name);
                }

                this.answerText3D[j].text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Fills attempts labels from their templates, e.g. "Tries left: [ATTEMPTS_REMAINING]" with 2
    /// attempts gives "Tries left: 2". It then raises QuestionCompleteEvent when attempts are zero
    /// or fewer, the question is done, or it is partly correct.
    /// </summary>
    public void DisplayAttempts()
    {
        int attempts = QuizManager.AttemptsRemaining(quizId, questionIndex);
        bool isComplete = QuizManager.IsQuestionDone(quizId, questionIndex);
        bool correctEnough = QuizManager.IsQuestionPartiallyCorrect(quizId, questionIndex);

        if (attemptsText.Length != 0)
        {
            // The template is captured only once, so text put on the label later is not picked up.
            if (originalAttemptsText == null)
            {
                originalAttemptsText = new string[attemptsText.Length];
                for (int i = 0; i < attemptsText.Length; i++)
                {
                    originalAttemptsText[i] = attemptsText[i].text;
                }
            }
            
            for (int j = 0; j < this.attemptsText.Length; j++)
            {
                if (this.attemptsText[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an attempt text object in " + gameObject.name);
                }

                this.attemptsText[j].text = this.originalAttemptsText[j].Replace(attemptsTag, attempts.ToString());
            }
        }

        if (attemptsText2D.Length != 0)
        {
            if (originalAttemptsText2D == null)
            {
                originalAttemptsText2D = new string[attemptsText2D.Length];
                for (int i = 0; i < attemptsText2D.Length; i++)
                {
                    originalAttemptsText2D[i] = attemptsText2D[i].text;
                }
            }
            
            for (int j = 0; j < this.attemptsText2D.Length; j++)
            {
                if (this.attemptsText2D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an attempt text object in " + gameObject.name);
                }

                this.attemptsText2D[j].text = this.originalAttemptsText2D[j].Replace(attemptsTag, attempts.ToString());
            }
        }

        if (attemptsText3D.Length != 0)
        {
            if (originalAttemptsText3D == null)
            {
                originalAttemptsText3D = new string[attemptsText3D.Length];
                for (int i = 0; i < attemptsText3D.Length; i++)
                {
                    originalAttemptsText3D[i] = attemptsText3D[i].text;
                }
            }
            
            for (int j = 0; j < this.attemptsText3D.Length; j++)
            {
                if (this.attemptsText3D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an attempt text object in " + gameObject.name);
                }

                this.attemptsText3D[j].text = this.originalAttemptsText3D[j].Replace(attemptsTag, attempts.ToString());
            }
        }

        // Any one of the three conditions is enough, and the event is raised on every call while
        // it holds, not only the first time.
        if (attempts <= 0 || isComplete || correctEnough)
        {
            QuestionCompleteEvent.Invoke();
        }
    }

    /// <summary>
    /// Fills score labels. The awarded figure is computed from the current picks, the current
    /// figure is the manager's running score, and the total comes from CalculateTotalScore over the
    /// whole synced quiz. It needs quizManager set by OnQuizStart.
    /// </summary>
    public void DisplayScore()
    {
        int awardedScore = QuizManager.CalculateEarnedScore(quizManager.CurrentQuizSynced.questions[questionIndex], _answers.ToArray());
        int possibleScore = quizManager.CurrentQuizSynced.questions[questionIndex].questionScore;
        int currentScore = quizManager.Score;
        int totalScore = QuizManager.CalculateTotalScore(quizManager.CurrentQuizSynced, true);
        
        Debug.Log("CURRENT SCORE: " + currentScore);
        Debug.Log("AWARDED SCORE: " + awardedScore);
        Debug.Log("MAX SCORE: " + possibleScore);
        Debug.Log("POSSIBLE SCORE: " + totalScore);

        if (scoreText.Length != 0)
        {
            if (originalScoreText == null)
            {
                originalScoreText = new string[scoreText.Length];
                for (int i = 0; i < scoreText.Length; i++)
                {
                    originalScoreText[i] = scoreText[i].text;
                }
            }
            
            for (int j = 0; j < this.scoreText.Length; j++)
            {
                if (scoreText[j] == null)
                {
                    Debug.LogError("HEY! You didn't put a score text object in " + gameObject.name);
                }

                this.scoreText[j].text = this.originalScoreText[j];
                
                // Each replace works on the previous result, starting from the template, so a
                // template may hold any mix of the four tags, each any number of times.
                this.scoreText[j].text = this.originalScoreText[j].Replace(awardedScoreTag, awardedScore.ToString());
                this.scoreText[j].text = this.scoreText[j].text.Replace(currentScoreTag, currentScore.ToString());
                this.scoreText[j].text = this.scoreText[j].text.Replace(possibleScoreTag, possibleScore.ToString());
                this.scoreText[j].text = this.scoreText[j].text.Replace(totalScoreTag, totalScore.ToString());
            }
        }

        if (scoreText2D.Length != 0)
        {
            if (originalScoreText2D == null)
            {
                originalScoreText2D = new string[scoreText2D.Length];
                for (int i = 0; i < scoreText2D.Length; i++)
                {
                    originalScoreText2D[i] = scoreText2D[i].text;
                }
            }
            
            for (int j = 0; j < this.scoreText2D.Length; j++)
            {
                if (scoreText2D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put a score text object in " + gameObject.name);
                }

                this.scoreText2D[j].text = this.originalScoreText2D[j].Replace(awardedScoreTag, awardedScore.ToString());
                this.scoreText2D[j].text = this.scoreText2D[j].text.Replace(currentScoreTag, currentScore.ToString());
                this.scoreText2D[j].text = this.scoreText2D[j].text.Replace(possibleScoreTag, possibleScore.ToString());
                this.scoreText2D[j].text = this.scoreText2D[j].text.Replace(totalScoreTag, totalScore.ToString());
            }
        }

        if (scoreText3D.Length != 0)
        {
            if (originalScoreText3D == null)
            {
                originalScoreText3D = new string[scoreText3D.Length];
                for (int i = 0; i < scoreText3D.Length; i++)
                {
                    originalScoreText3D[i] = scoreText3D[i].text;
                }
            }
            
            for (int j = 0; j < this.scoreText3D.Length; j++)
            {
                if (scoreText3D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put a score text object in " + gameObject.name);
                }

                this.scoreText3D[j].text = this.originalScoreText3D[j].Replace(awardedScoreTag, awardedScore.ToString());
                this.scoreText3D[j].text = this.scoreText3D[j].text.Replace(currentScoreTag, currentScore.ToString());
                this.scoreText3D[j].text = this.scoreText3D[j].text.Replace(possibleScoreTag, possibleScore.ToString());
                this.scoreText3D[j].text = this.scoreText3D[j].text.Replace(totalScoreTag, totalScore.ToString());
            }
        }
    }

    /// <summary>
    /// Joins the explanations of ticked answers, each followed by " \n", and puts the same text on
    /// every shared answer label. With answers 0 and 2 ticked it gives "E0 \nE2 \n"; with none
    /// ticked the labels are blanked.
    /// </summary>
    public void DisplayAnswers()
    {
        string answerContent = string.Empty;

        for (int i = 0; i < this.quizAnswers.Length; i++)
        {
            // Same bound as PopulateAnswers: slots past the question's answer count are skipped.
            if (i == quizManager.CurrentQuizSynced.questions[questionIndex].answers.Length) break;

            if (this.quizAnswers[i].state)
            {
                answerContent = answerContent + quizManager.CurrentQuizSynced.questions[questionIndex].answers[i].explanation + " \n";
            }
        }

        if (this.answerText.Length != 0)
        {
            for (int j = 0; j < this.answerText.Length; j++)
            {
                if (this.answerText[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an answer text object in " + gameObject.name);
                }

                this.answerText[j].text = answerContent;
            }
        }

        if (this.answerText2D.Length != 0)
        {
            for (int j = 0; j < this.answerText2D.Length; j++)
            {
                if (this.answerText2D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an answer text object in " + gameObject.name);
                }

                this.answerText2D[j].text = answerContent;
            }
        }

        if (this.answerText3D.Length != 0)
        {
            for (int j = 0; j < this.answerText3D.Length; j++)
            {
                if (this.answerText3D[j] == null)
                {
                    Debug.LogError("HEY! You didn't put an answer text object in " + gameObject.name);
                }

                this.answerText3D[j].text = answerContent;
            }
        }
    }
}
