/*
 * Handles a one-choice question. The caller passes whether the picked answer was right, and the
 * component logs the prompt when question text is assigned, then plays particles and a sound in
 * the correct or incorrect style. A correct answer hides this question and shows the next one if
 * there is one.
 */
using UnityEngine;

public class SingleAnswerQuestion : MonoBehaviour
{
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
        // An inspector-assigned source is kept; only a missing one is looked up on this
        // GameObject.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Unlike the multiple-answer grader, this writes only the prompt to the LabReport, not whether
    /// the answer was right.
    /// </summary>
    public void SubmitAnswer(bool correctAnswer)
    {
        if (questionText != null)
        {
            LabReport.Instance.AddWithTimeStamp("Question: " + questionText.text);
        }

        if (correctAnswer)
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
        particleSystemRenderer.material = CorrectMaterial;
        particleSystem.Play();
        audioSource.PlayOneShot(CorrectAudioClip);
        // A null nextQuestion lets the last question in a chain just close itself.
        if (nextQuestion != null)
        {
            nextQuestion.SetActive(true);
        }
        thisQuestion.SetActive(false);
    }

    public void IncorrectAnswer()
    {
        particleSystemRenderer.material = IncorrectMaterial;
        particleSystem.Play();
        audioSource.PlayOneShot(IncorrectAudioClip);
    }
}
