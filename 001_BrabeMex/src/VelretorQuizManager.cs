using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using TMPro;
using UnityEngine.UI;

public class VelretorQuizManager : MonoBehaviour
{
    /// <summary>
    /// A file of questions loaded from File manager.
    /// </summary>
    [SerializeField] Assignment quiz;
    public Assignment spanishQuiz;

    /// <summary>
    /// Cache for question count.
    /// </summary>
    int questionCount;

    /// <summary>
    /// Cache for questions somplete.
    /// </summary>
    int questionsCompleted;

    public List<GameTask> Questions { get => quiz.tasks;}

    int currentIndex;
    public int CurrentIndex 
    {
        get => currentIndex;
        set 
        {
            // Wraps any index into 0..questionCount-1 so paging past either end loops around, e.g.
            // with 5 questions -1 becomes 4 and 5 becomes 0.
            int newIndex = ((value % questionCount) + questionCount) % questionCount;
            if (newIndex != currentIndex) 
            {
                // The old question is abandoned before the index moves, because CurrentQuestion
                // reads currentIndex.
                CurrentQuestion.Abandon();
                currentIndex = newIndex;

                UpdateQuestionNumber();
                CurrentQuestion.MakeAvailable();

                QuestionSettings settings = Questions[currentIndex].GetTaskComponent<QuestionSettings>();
                // The confirm button is enabled only for an answered question that has not been
                // confirmed yet.
                ConfirmButton.interactable = settings.IsAnswered && !settings.IsConfirmed;
            }

            // The sprite and hint refresh even when the index is unchanged.
            UpdateNextButtonSprite();

            RefreshHint();
        }
    }
    public GameTask CurrentQuestion { get{ return Questions[currentIndex]; } }
    private System.Action PrimeTasks;
    public bool isPracticeQuiz = false;

    /// <summary>
    /// UI objects for toggles at the end of an exhibit outro.
    /// </summary>
    List<QuestionToggle> questionToggles;

    [SerializeField] private TextMeshProUGUI questionNumber;

    /// <summary>
    /// A Monobehavior that enables the attached gameobject automatically.
    /// It is not initialized the same as other Monobehaviors, thus
    /// it is its own template.
    /// </summary>
    public QuestionUI questionTemplate;

    /// <summary>
    /// A template for all QuestionToggle objects.
    /// </summary>
    public QuestionToggle questionToggleTemplate;

    /// <summary>
    /// Hint text object.
    /// </summary>
    public TextMeshProUGUI HintText;

    // STORED AS REFS TO SHOW ON SCREEN
    /// <summary>
    /// UI objects that show the text contents for questions.
    /// </summary>
    List<QuestionUI> questionUIs;

    // Audio Source for voice over
    private AudioSource audioSource;

    // Object to continue after exhibit outro questions and sim end
    public HoldButton ConfirmButton;

    // Quiz End Display
    public GameObject QuizEndDisplay;

    [SerializeField] Image nextButtonImage;
	[SerializeField] Sprite startOverSprite;   // sprite when it's the last page
	[SerializeField] Sprite nextPageSprite;    // sprite otherwise

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();

        questionUIs = new List<QuestionUI>();

        questionCount = quiz.tasks.Count;

        questionToggles = new List<QuestionToggle>();

        for (int i = 0; i < questionCount; i++)
        {
            GameTask question = Questions[i];
            question.Init();
            PrimeTasks += question.Prime;

            QuestionUI questionUI = Instantiate(questionTemplate.gameObject, questionTemplate.transform.parent).GetComponent<QuestionUI>();
            questionUI.Init(question);
            questionUI.quizManager = this;
            questionUIs.Add(questionUI);

            QuestionToggle questionToggle = Instantiate(questionToggleTemplate.gameObject, questionToggleTemplate.transform.parent).GetComponent<QuestionToggle>();
            questionToggle.quiz = this;
            questionToggle.index = i;
            questionToggle.gameObject.SetActive(true);
            questionToggles.Add(questionToggle);
        }

        // Starting index set to first page
        UpdateQuestionNumber();
        UpdateNextButtonSprite();
    }

    private void OnEnable()
    {
        ResetQuiz();
    }

    public GameTask GetQuestionAtIndex(int index)
    {
        return quiz.tasks[index];
    }

    public void EnableConfirmButton()
    {
        ConfirmButton.interactable = true;
    }

    public void DisableConfirmButton()
    {
        ConfirmButton.interactable = false;
    }

    [Button]
    public void nextQuestion()
    {
        // On the last question, going forward restarts the quiz instead of wrapping to the first
        // question.
        if (currentIndex >= questionCount - 1)
        {
            ResetQuiz();
            return;
        }

        CurrentIndex++;
    }

    /// <summary>
    /// Start over or fall back a question at the post-module quiz depending on if this is the first or last question.
    /// </summary>
    /// <param name="next"></param>
    public void ShiftQuestion(bool next)
    {
        if (next)
        {
            if (currentIndex >= questionCount - 1)
            {
                ResetQuiz();
                return;
            }
        }
        
        // Going back from the first question wraps to the last one through the CurrentIndex
        // setter.
        CurrentIndex += next ? 1 : -1;
    }


    /// <summary>
    /// Abandons the question still shown, re-primes every question, then returns to the first page
    /// with all toggles, answers and the end display cleared.
    /// </summary>
    private void ResetQuiz()
    {
        // With no questions there is nothing to reset, and CurrentQuestion would index an empty
        // list.
        if(questionCount <= 0)
            return;

        CurrentQuestion.Abandon();
        PrimeTasks?.Invoke();
        currentIndex = 0;
        questionsCompleted = 0;


        foreach (var questionToggle in questionToggles)
        {
            questionToggle.ResetToggle();
        }

        foreach (var questionUI in questionUIs)
        {
            questionUI.ResetQuestions();
        }

        CurrentQuestion.MakeAvailable();
        DisableConfirmButton();
        QuizEndDisplay.SetActive(false);
        UpdateQuestionNumber();
        UpdateNextButtonSprite();

        RefreshHint();
    }

    private void RefreshHint()
    {
        if (HintText == null || questionCount <= 0)
            return;

        VXRLTranslationHandler.Translate(HintText, CurrentQuestion?.GetFieldTranslation(Field.Attribute.Explanation));
    }

    private void UpdateQuestionNumber()
    {
        if (questionNumber == null) return;

        string number = (currentIndex + 1).ToString();
        // Pads to two digits, e.g. question 3 shows "03" while question 12 shows "12".
        questionNumber.text = number.Length < 2 ? $"0{number}" : number;
    }

    private void UpdateNextButtonSprite() 
    {
        if (nextButtonImage == null) return;

        // The last page shows the start-over sprite, because going forward from it resets the
        // quiz.
        Sprite target = (currentIndex >= questionCount - 1) ? startOverSprite : nextPageSprite;
        if (nextButtonImage.sprite != target)
            nextButtonImage.sprite = target;
    }

    /// <summary>
    /// Every confirmation counts towards completion; the end display appears once the count reaches
    /// the number of questions.
    /// </summary>
    public void ConfirmUserAnswers()
    {
        questionUIs[CurrentIndex].ConfirmSelectedAnswers();
        Questions[CurrentIndex].CompleteTask();
        questionsCompleted++;

        if (questionsCompleted >= questionCount)
        {
            QuizEndDisplay.SetActive(true);

            // Practice quizzes never record the persistent objective.
            if (!isPracticeQuiz)
            {
                // Mark the post-module quiz objective complete in the persistent task tracker.
                VXRLModuleCompletion.CompletePersistentObjective("Complete the Discover quiz");
            }
        }
    }

    public void PlayQuestionAudio()
    {
        if (audioSource == null || questionCount <= 0)
            return;

        // The voice-over comes from the Description field; a question without one stops playback
        // and leaves no clip.
        Dialogue voiceOver = Questions[CurrentIndex].GetField<DialogueField>(Field.Attribute.Description)?.value;

        audioSource.Stop();
        audioSource.clip = voiceOver?.clip;
        if (audioSource.clip != null)
        {
            audioSource.Play();
        }
    }

    bool Muted = false;
    public void MuteQuestionAudio()
    {
        if (audioSource == null)
            return;

        // Each call toggles between pausing and resuming the current clip.
        if (!Muted)
        {
            audioSource.Pause();
            Muted = true;
        }
        else
        {
            audioSource.Play();
            Muted = false;
        }

            
    }
}
