/*
 * Fills on-screen question panels with randomly chosen questions. QuestionInformation holds the
 * authored question text, answers, an optional sprite and which letter A to D is correct.
 * QuestionDisplays holds a panel's image and text field, plus a correct and an incorrect input
 * object for each letter. SetQuestionDisplays refills two static pools from the inspector arrays
 * when they are empty, then calls SetQuestionInformation totalQuestions times. Each call pairs a
 * random panel with a random question, turns on the right input object per letter, writes the text
 * and removes both from their pools.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class QuestionDisplays
{
    public string name;
    public Image image;
    public TextMeshProUGUI displayUI;
    
    /// <summary>
    /// The input objects come in correct/incorrect pairs per letter. Once a question with a correct
    /// flag is placed on this panel, exactly one object of each pair is active.
    /// </summary>
    public GameObject correctAnswerInputA;
    public GameObject correctAnswerInputB;
    public GameObject correctAnswerInputC;
    public GameObject correctAnswerInputD;
    
    public GameObject incorrectAnswerInputA;
    public GameObject incorrectAnswerInputB;
    public GameObject incorrectAnswerInputC;
    public GameObject incorrectAnswerInputD;
}

[System.Serializable]
public class QuestionInformation
{
    public string name;
    public Sprite image;
    
    [TextArea(4, 10)]
    public string question;

    [TextArea(4, 10)]
    public string answers;

    /// <summary>
    /// Filled at run time from whichever panel the question was placed on, which is why the
    /// inspector hides them; they keep that last panel's references.
    /// </summary>
    [HideInInspector]
    public TextMeshProUGUI questionDisplayUGUI;
    
    [HideInInspector]
    public GameObject correctAnswerInputA;
    
    [HideInInspector]
    public GameObject correctAnswerInputB;

    [HideInInspector]
    public GameObject correctAnswerInputC;
    
    [HideInInspector]
    public GameObject correctAnswerInputD;
    
    [HideInInspector]
    public GameObject incorrectAnswerInputA;

    [HideInInspector]
    public GameObject incorrectAnswerInputB;

    [HideInInspector]
    public GameObject incorrectAnswerInputC;

    [HideInInspector]
    public GameObject incorrectAnswerInputD;

    /// <summary>
    /// Checked in the order A, B, C, D, and the first true flag wins. If none is true, the panel's
    /// input objects keep whatever active state they had.
    /// </summary>
    public bool aCorrect;
    public bool bCorrect;
    public bool cCorrect;
    public bool dCorrect;
}

public class QuestionManager : MonoBehaviour
{
    /// <summary>
    /// Decremented to zero by SetQuestionDisplays, so a second call on the same instance places no
    /// further questions.
    /// </summary>
    [SerializeField] int totalQuestions = 10;
    public QuestionInformation[] questions;
    /// <summary>
    /// Static, so the pool is shared by every QuestionManager and keeps its leftovers across calls
    /// and scene loads; a manager with a different questions array draws from another manager's
    /// leftovers until the pool is empty.
    /// </summary>
    static List<QuestionInformation> unansweredQuestions;
    private QuestionInformation currentQuestion;
    public QuestionDisplays[] questionDisplays;
    static List<QuestionDisplays> unusedQuestionDisplays;
    private QuestionDisplays currentQuestionDisplay;

    // Start is called before the first frame update
    void Start()
    {
        
    }
    
    public void SetQuestionDisplays()
    {
        // Refilled only when null or empty, so questions left over from an earlier call are used
        // up before any refill.
        if (unansweredQuestions == null || unansweredQuestions.Count == 0)
        {
            unansweredQuestions = questions.ToList<QuestionInformation>();
        }

        if (unusedQuestionDisplays == null || unusedQuestionDisplays.Count == 0)
        {
            unusedQuestionDisplays = questionDisplays.ToList<QuestionDisplays>();
        }

        // totalQuestions must not exceed the size of either pool, because neither pool is refilled
        // inside this loop. Example: with 10 questions, 10 panels and totalQuestions 10, every
        // panel and every question is used exactly once.
        while (totalQuestions > 0)
        {
            SetQuestionInformation();
            totalQuestions--;
        }
    }

    private void SetQuestionInformation()
    {
        // The integer Random.Range excludes its maximum, so index falls in 0..Count-1. Both
        // indices are kept so the same entries can be removed at the end.
        int index = Random.Range(0, unusedQuestionDisplays.Count);
        currentQuestionDisplay = unusedQuestionDisplays[index];

        int index2 = Random.Range(0, unansweredQuestions.Count);
        currentQuestion = unansweredQuestions[index2];
        
        // Copies the panel's input references onto the question so the activation below can work
        // through currentQuestion.
        currentQuestion.correctAnswerInputA = currentQuestionDisplay.correctAnswerInputA;
        currentQuestion.correctAnswerInputB = currentQuestionDisplay.correctAnswerInputB;
        currentQuestion.correctAnswerInputC = currentQuestionDisplay.correctAnswerInputC;
        currentQuestion.correctAnswerInputD = currentQuestionDisplay.correctAnswerInputD;
        currentQuestion.incorrectAnswerInputA = currentQuestionDisplay.incorrectAnswerInputA;
        currentQuestion.incorrectAnswerInputB = currentQuestionDisplay.incorrectAnswerInputB;
        currentQuestion.incorrectAnswerInputC = currentQuestionDisplay.incorrectAnswerInputC;
        currentQuestion.incorrectAnswerInputD = currentQuestionDisplay.incorrectAnswerInputD;
        
        if (currentQuestion.aCorrect)
        {
            currentQuestion.incorrectAnswerInputA.gameObject.SetActive(false);
            currentQuestion.correctAnswerInputA.gameObject.SetActive(true);
            
            currentQuestion.incorrectAnswerInputB.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputB.gameObject.SetActive(false);

            currentQuestion.incorrectAnswerInputC.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputC.gameObject.SetActive(false);

            currentQuestion.incorrectAnswerInputD.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputD.gameObject.SetActive(false);
        }
        else if (currentQuestion.bCorrect)
        {
            currentQuestion.incorrectAnswerInputA.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputA.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputB.gameObject.SetActive(false);
            currentQuestion.correctAnswerInputB.gameObject.SetActive(true);
            
            currentQuestion.incorrectAnswerInputC.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputC.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputD.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputD.gameObject.SetActive(false);
        }
        else if (currentQuestion.cCorrect)
        {
            currentQuestion.incorrectAnswerInputA.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputA.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputB.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputB.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputC.gameObject.SetActive(false);
            currentQuestion.correctAnswerInputC.gameObject.SetActive(true);
            
            currentQuestion.incorrectAnswerInputD.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputD.gameObject.SetActive(false);
        }
        else if (currentQuestion.dCorrect)
        {
            currentQuestion.incorrectAnswerInputA.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputA.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputB.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputB.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputC.gameObject.SetActive(true);
            currentQuestion.correctAnswerInputC.gameObject.SetActive(false);
            
            currentQuestion.incorrectAnswerInputD.gameObject.SetActive(false);
            currentQuestion.correctAnswerInputD.gameObject.SetActive(true);
        }
        
        // Without a sprite, the panel's image GameObject is deactivated.
        currentQuestion.questionDisplayUGUI = currentQuestionDisplay.displayUI;
        if (currentQuestion.image != null)
        {
            currentQuestionDisplay.image.sprite = currentQuestion.image;
        }
        else
        {
            currentQuestionDisplay.image.gameObject.SetActive(false);
        }
        // Shows the question, then a line holding a single space, then the answers block.
        currentQuestion.questionDisplayUGUI.text = currentQuestion.question + "\n \n" + currentQuestion.answers;
        Debug.Log("Setting new question: " + currentQuestion.name + " on " + currentQuestionDisplay.displayUI.name);
        
        // Removing the used entries consumes this panel–question pair. Both Count guards are true
        // here, because an index was just read from each list.
        if (unusedQuestionDisplays.Count > 0)
        {
            unusedQuestionDisplays.RemoveAt(index);
        }
        
        if (unansweredQuestions.Count > 0)
        {
            unansweredQuestions.RemoveAt(index2);
        }
    }
}
