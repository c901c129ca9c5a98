/*
 * Connects one quiz to a node graph, turning the quiz's events into flow outputs and its state
 * into number sockets. QuizManager's events are static and shared by every quiz. Each handler
 * therefore fires its output only when the sender is the QuizManager handed over by quizFile's
 * onGeneratedEvent. Before that event arrives, _quizManager is null, so any non-null sender is
 * ignored.
 */
using Pelvotia;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.QuizSystem;
using QuizManager = BrabeMex.QuizSystem.QuizManager;

public class UserFileQuizNode : AbstractNode
{
    [SerializeField] private SpawnableUserFileQuiz quizFile;

    private QuizManager _quizManager;

    public FlowOutputSocket onStarted;
    public FlowOutputSocket onNewQuestion;
    public FlowOutputSocket onRedoQuestion;
    public FlowOutputSocket onAnswerSubmitted;
    public FlowOutputSocket onExceededAttempts;
    public FlowOutputSocket onComplete;

    public NumberOutputSocket currQuestion;
    public NumberOutputSocket totalQuestions;
    public NumberOutputSocket currScore;
    
    public LogicOutputSocket lastAnswerCorrect;

    protected override void Start()
    {
        base.Start();
        quizFile.onGeneratedEvent += QuizGenerated;
        QuizManager.QuizStartEvent += Started;
        QuizManager.NewQuestionEvent += NewQuestion;
        QuizManager.RedoQuestionEvent += RedoQuestion;
        QuizManager.AttemptsExceededEvent += ExceededAttempts;
        QuizManager.QuizCompleteEvent += Completed;
        QuizManager.CorrectAnswerEvent += CorrectAnswer;
        QuizManager.IncorrectAnswerEvent += IncorrectAnswer;
    }

    private void QuizGenerated(QuizManager quizManager)
    {
        _quizManager = quizManager;
        // These sockets read the quiz each time they are asked rather than caching a value.
        // CurrentQuestionIndex is zero-based, so the first question reports 1.
        currQuestion.onAsked.AddListener(() =>
        {
            currQuestion.SetSocketValue(_quizManager.CurrentQuestionIndex + 1);
        });
        totalQuestions.onAsked.AddListener(() =>
        {
            // The total comes from the length of the synced quiz's question array, read when
            // asked.
            totalQuestions.SetSocketValue(_quizManager.CurrentQuizSynced.questions.Length);
        });
        currScore.onAsked.AddListener(() =>
        {
            currScore.SetSocketValue(_quizManager.Score);
        });
    }

    private void Started(QuizManager incoming)
    {
        if (incoming == _quizManager)
        {
            onStarted.Flow();
        }
    }
    private void NewQuestion(QuizManager incoming)
    {
        if (incoming == _quizManager)
        {
            onNewQuestion.Flow();
        }
    }
    private void RedoQuestion(QuizManager incoming)
    {
        if (incoming == _quizManager)
        {
            onRedoQuestion.Flow();
        }
    }
    private void ExceededAttempts(QuizManager incoming)
    {
        if (incoming == _quizManager)
        {
            onExceededAttempts.Flow();
        }
    }
    private void Completed(QuizManager incoming)
    {
        if (incoming == _quizManager)
        {
            onComplete.Flow();
        }
    }

    private void CorrectAnswer(QuizManager incoming)
    {
        // The result socket is set before the flow fires, so nodes reached through
        // onAnswerSubmitted read this answer's correctness.
        if (incoming == _quizManager)
        {
            lastAnswerCorrect.SetSocketValue(true);
            onAnswerSubmitted.Flow();
        }
    }
    private void IncorrectAnswer(QuizManager incoming)
    {
        if (incoming == _quizManager)
        {
            lastAnswerCorrect.SetSocketValue(false);
            onAnswerSubmitted.Flow();
        }
    }

    private void OnDestroy()
    {
        // The events are static, so unless these handlers are removed, the QuizManager events
        // would keep referencing and calling this destroyed node.
        QuizManager.QuizStartEvent -= Started;
        QuizManager.NewQuestionEvent -= NewQuestion;
        QuizManager.RedoQuestionEvent -= RedoQuestion;
        QuizManager.AttemptsExceededEvent -= ExceededAttempts;
        QuizManager.QuizCompleteEvent -= Completed;
        QuizManager.CorrectAnswerEvent -= CorrectAnswer;
        QuizManager.IncorrectAnswerEvent -= IncorrectAnswer;
    }
}
