/*
 * Colors a quiz navigation button for the question at its index. While enabled, it follows that
 * question's available, complete and abandon events to track whether the question is current,
 * answered and passed. SetColor multiplies a result color by a state tint. Clicking the button
 * makes its question current in the quiz manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestionToggle : MonoBehaviour
{
    public int index;
    public Image image;
    public VelretorQuizManager quiz;

    private bool passed = false;
    private bool answered = false;

    private bool selected = false;

    public Color primedColor = Color.grey;
    public Color answeredColor = Color.grey;
    public Color selectedColor = Color.white;

    public Color correctColor = Color.green;
    public Color incorrectColor = Color.red;

    /// <summary>
    /// Looked up on every access, so quiz must be assigned and able to return this index before
    /// OnEnable runs.
    /// </summary>
    public GameTask question => quiz.GetQuestionAtIndex(index);
    public QuestionSettings questionSettings => question.GetTaskComponent<QuestionSettings>();

    private void OnValidate()
    {
        image = GetComponent<Image>();
    }

    void Awake()
    {
        image = GetComponent<Image>();
        SetColor();
    }

    void OnEnable()
    {
        question.OnAvailable += Select;
        question.OnComplete += Mark;
        question.OnAbandon += Deselect;
        SetColor();
    }

    /// <summary>
    /// Clears the state without recoloring; the next OnEnable repaints.
    /// </summary>
    void OnDisable()
    {
        question.OnAvailable -= Select;
        question.OnComplete -= Mark;
        question.OnAbandon -= Deselect;

        selected = false;
        answered = false;
        passed = false;
    }

    [NaughtyAttributes.Button("SetColor")]
    public void SetColor()
    {
        // The result color is white until answered, then correct or incorrect. It is multiplied by
        // a tint that is white when selected and otherwise answered or primed. For example, an
        // answered, passed, unselected toggle shows correctColor × answeredColor.
        Color color = Color.white;
        Color colorOverride = Color.white;

        if (!selected)
        {
            if (answered)
                colorOverride = answeredColor;
            else
                colorOverride = primedColor;
        }

        if (answered)
        {
            if (passed)
                color = correctColor;
            else
                color = incorrectColor;
        }

        image.color = color * colorOverride;
    }

    /// <summary>
    /// Reads the pass result from QuestionSettings when the question completes.
    /// </summary>
    public void Mark(GameTask task)
    {
        passed = questionSettings.UserPassed;
        answered = true;
        SetColor();
    }

    public void Select(GameTask task)
    {
        selected = true;
        SetColor();
    }

    public void Deselect(GameTask task)
    {
        selected = false;
        SetColor();
    }

    public void ResetToggle()
    {
        passed = false;
        answered = false;
        // After a reset, only the toggle at the quiz's current index stays selected.
        selected = index == quiz.CurrentIndex;
        SetColor();
    }

    public void OnClick()
    {
        quiz.CurrentIndex = index;
    }
}
