/*
 * Shows a task's explanation text and clip as a question and passes the task to a QuestionUI. When
 * DisableConfirmButton reports the result, it swaps Confirm for Continue, and Continue completes
 * the task.
 */
using TMPro;
using UnityEngine;

public class TaskQuestionDisplay : MonoBehaviour
{
    private bool initialized = false;
    private GameTask task;

    [SerializeField]
    private TextMeshProUGUI questionText;

    [SerializeField]
    private AudioSource audioSrc;

    [SerializeField]
    private HoldButton ConfirmButton;

    [SerializeField]
    private HoldButton ContinueButton;

    [SerializeField]
    private QuestionUI question;

    [SerializeField] AudioClip CorrectSound;
    [SerializeField] AudioClip IncorrectSound;

    private bool Muted = false;


    public bool Init(GameTask task, TaskEvaluator taskEvaluator)
    {
        if (initialized)
        {
            return false;
        }
        this.task = task;

        DialogueField dialogue;
        if (task.data != null && task.GetField(Field.Attribute.Explanation, out dialogue))
        {
            this.questionText.text = dialogue.value.text;
            this.audioSrc.clip = dialogue.value.clip;
        }

        this.ContinueButton.OnConfirm.AddListener(this.CompleteTask);

        // question is given this display before its Init runs, so the reference is already set
        // during initialization.
        question.questionDisplay = this;
        question.Init(task);

        initialized = true;
        return true;
    }

    private void OnEnable()
    {
        // Each enable plays the clip and resets the question through ResetQuestions.
        audioSrc.Play();
        question.ResetQuestions();
    }

    public void EnableConfirmButton()
    {
        this.ConfirmButton.interactable = true;
    }

    public void DisableConfirmButton(bool userPassed)
    {
        // Plays the correct or incorrect sound, then swaps Confirm for an interactable Continue
        // button.
        if (userPassed)
            this.audioSrc.PlayOneShot(this.CorrectSound);
        else
            this.audioSrc.PlayOneShot(this.IncorrectSound);

        this.ConfirmButton.gameObject.SetActive(false);
        this.ContinueButton.gameObject.SetActive(true);
        this.ContinueButton.interactable = true;
    }

    void CompleteTask()
    {
        task.CompleteTask();
    }

    public void PlayQuestionAudio()
    {
        audioSrc.Stop();
        audioSrc.Play();
    }

    public void MuteQuestionAudio()
    {
        // Toggles between pausing and resuming. Play after Pause continues from where the clip was
        // paused.
        if (Muted == false)
        {
            audioSrc.Pause();
            Muted = true;
        }
        else
        {
            audioSrc.Play();
            Muted = false;
        }
    }
}
