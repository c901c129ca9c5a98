/*
 * Grades a question with several correct options by comparing each toggle's selection with its
 * correct flag. It logs the prompt and the outcome to the LabReport and shows particles and a
 * sound in the matching style. A correct submission moves on by activating the next question
 * object and hiding this one.
 */
using UnityEngine;

public class MultipleAnswerQuestion : MonoBehaviour
{
    [SerializeField] private ToggleSelection[] buttons;
    private int answersCorrectlySelected;
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private ParticleSystemRenderer particleSystemRenderer;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Material CorrectMaterial;
    [SerializeField] private Material IncorrectMaterial;
    [SerializeField] private AudioClip CorrectAudioClip;
    [SerializeField] private AudioClip IncorrectAudioClip;
    [SerializeField] private GameObject thisQuestion;
    [SerializeField] private GameObject nextQuestion;
    [SerializeField] private TMPro.TextMeshProUGUI questionText;

    // Start is called before the first frame update
    void Start()
    {
        // This replaces any inspector-assigned source with the AudioSource on this GameObject, so
        // that component needs to be present.
        audioSource = GetComponent<AudioSource>();
    }

    public void SubmitAnswers()
    {
        if (questionText != null)
        {
            LabReport.Instance.AddWithTimeStamp("Question: " + questionText.text);
        }

        // The count is reset on every submission, so each retry is scored from zero.
        answersCorrectlySelected = 0;
        //Check if the selected buttons are correct for a multiple answer question
        foreach (ToggleSelection button in buttons)
        {
            // A button counts as right when it is selected and correct, or unselected and not
            // correct; with four buttons, two of them correct and only those two picked, the count
            // reaches 4.
            if(button.returnButtonSelected() && button.returnCorrectAnswer())
            {
                answersCorrectlySelected++;
            }
            if(!button.returnButtonSelected() & !button.returnCorrectAnswer())
            {
                answersCorrectlySelected++;
            }
        }

       // Every button must be right, so one wrong pick or one missed correct option fails the
       // whole answer; an empty array gives 0 == 0 and counts as correct.
       if(answersCorrectlySelected == buttons.Length)
        {
            CorrectAnswer();
        }
        else
        {
            IncorrectAnswer();
        }
    }

    public void CorrectAnswer()
    {
        LabReport.Instance.AddWithTimeStamp("Student answered correctly.");
        particleSystemRenderer.material = CorrectMaterial;
        particleSystem.Play();
        audioSource.PlayOneShot(CorrectAudioClip);
        nextQuestion.SetActive(true);
        thisQuestion.SetActive(false);
    }

    public void IncorrectAnswer()
    {
        LabReport.Instance.AddWithTimeStamp("Student answered incorrectly.");
        particleSystemRenderer.material = IncorrectMaterial;
        particleSystem.Play();
        audioSource.PlayOneShot(IncorrectAudioClip);
    }
}
