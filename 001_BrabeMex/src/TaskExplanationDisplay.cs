/*
 * Fills a task panel from a GameTask: the translated title, an optional description and
 * explanation, the explanation clip and one image per reference sprite, and then wires the hold
 * buttons. With a Checklist, Pass and Fail are mapped to correct or incorrect by the checklist's
 * own result. A wrong answer shows the explanation and a Confirm button that completes the task.
 * Without a Checklist, slide-show mode makes Pass and Fail act as next and previous. OnEnable
 * stops the task's audio and plays the clip after a short delay, unless the panel is showing a
 * checklist test.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Audio;

[Serializable]
public class TaskExplanationDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject canvas;

    [SerializeField]
    private bool activateOnInit;

    [SerializeField]
    private TextMeshProUGUI Header;

    [SerializeField, Tooltip("Description field text will be used for secondaryHeader")]
    private TextMeshProUGUI secondaryHeader;

    [SerializeField]
    private TextMeshProUGUI Explanation;

    [SerializeField]
    private GameObject ImageTemplate;

    [SerializeField]
    private Transform imageParent;

    [SerializeField]
    private HoldButton PassButton;

    [SerializeField]
    private HoldButton FailButton;

    [SerializeField]
    private UnityEngine.UI.Button muteButton;
    [SerializeField]
    private UnityEngine.UI.Button unmuteButton;
    [SerializeField]
    private UnityEngine.UI.Button replayButton;
    [SerializeField]
    private AudioMixer descriptionMixer;
    [SerializeField]
    private bool playAudioOnAwake = true;

    [SerializeField]
    private HoldButton ConfirmButton;

    [SerializeField]
    private AudioSource audioSrc;

    [SerializeField, Tooltip("If true: Previous and Continue button functionality will be used instead of Pass/Fail")]
    private bool slideShow;

    private bool initialized = false;

    public bool disableConfirm = false;

    private GameTask task;
    private Checklist checklist;

    public bool Init(GameTask task, TaskEvaluator taskEvaluator)
    {
        // Init runs only once. Later calls just reopen the canvas in slide-show mode and return
        // false, so callers know nothing was rebuilt.
        if (initialized)
        {
            if (slideShow)
            {
                this.canvas.SetActive(true);
            }
            return false;
        }

        this.task = task;

        Debug.Log("Display Init");
        if (task.data != null)
        {
            Debug.Log("Adding Explanation Text! - " + task.data.Title);
            VXRLTranslationHandler.Translate(this.Header, task.GetTitleTranslation());
            DialogueField descript;
            // The secondary header is filled only when it is assigned and the task has a
            // Description dialogue field.
            if (this.secondaryHeader != null && task.GetField(Field.Attribute.Description, out descript))
            {
                VXRLTranslationHandler.Translate(this.secondaryHeader, task.GetFieldTranslation(Field.Attribute.Description));
            }

            DialogueField dialogue;
            if (task.GetField(Field.Attribute.Explanation, out dialogue))
            {
                VXRLTranslationHandler.Translate(this.Explanation, task.GetFieldTranslation(Field.Attribute.Explanation));
                // The clip comes from the same explanation field whose text is shown, so OnEnable
                // can play it.
                this.audioSrc.clip = dialogue.value.clip;
            }
        }

        ReferenceField tr;
        if (task.GetField(Field.Attribute.References, out tr))
        {
            Debug.Log("ReferenceField Detected: " + task.data.name + " | Total: " + tr.value.Count);
            // An empty reference list hides the image area. Otherwise each sprite gets its own
            // clone of ImageTemplate under imageParent.
            if (tr.value.Count == 0)
            {
                this.imageParent.gameObject.SetActive(false);
            }
            else
            {
                foreach (var image in tr.value)
                {
                    var GO = Instantiate(ImageTemplate, imageParent);
                    GO.transform.SetParent(imageParent, false);
                    GO.GetComponent<Image>().sprite = image;
                    // Each clone is turned on here, whether or not the template itself is active.
                    GO.SetActive(true);
                }
            }
            
        }

        Checklist c;
        if (task.GetTaskComponent(out c))
        {
            this.checklist = c;
            if (task.isTest)
            {
                // In a test, the explanation and images stay hidden until a wrong answer shows
                // them in TaskIncorrect.
                this.Explanation.gameObject.SetActive(false);
                this.imageParent.gameObject.SetActive(false);
            }

            // Example: if the checklist passes, pressing Pass calls TaskCorrect. If it fails,
            // pressing Pass calls TaskIncorrect and Fail becomes the correct answer.
            if (c.Passes)
            {
                PassButton.OnConfirm.AddListener(TaskCorrect);
                FailButton.OnConfirm.AddListener(TaskIncorrect);
            }
            else
            {
                PassButton.OnConfirm.AddListener(TaskIncorrect);
                FailButton.OnConfirm.AddListener(TaskCorrect);
            }

            this.PassButton.gameObject.SetActive(true);
            this.FailButton.gameObject.SetActive(true);

            // Confirm starts hidden and only TaskIncorrect shows it, so the user reads the
            // explanation before completing.
            this.ConfirmButton.OnConfirm.AddListener(CompleteTask);
            this.ConfirmButton.gameObject.SetActive(false);
        }
        else if (this.slideShow)
        {
            this.PassButton.OnConfirm.AddListener(CompleteTask);
            this.FailButton.OnConfirm.AddListener(this.PreviousTask);
            this.PassButton.gameObject.SetActive(true);

            Debug.Log("Task: " + task.data.Title + " Index: " + task.index);
            
            // The first slide, index 0, has no previous task, so its back button is hidden.
            if(task.index < 1) {
                Debug.Log("Display Task Index: " + task.index);
                this.FailButton.gameObject.SetActive(false);
            }
        }

        // This hides Confirm at init only. TaskIncorrect can still show it later.
        if (this.disableConfirm)
        {
            this.ConfirmButton.gameObject.SetActive(false);
        }

        this.initialized = true;

        // The canvas is shown at init only when activateOnInit is set.
        this.canvas.SetActive(this.activateOnInit);
        return true;
    }

    void TaskIncorrect()
    {
        if (this.checklist != null)
            this.checklist.userPassed = false;

        this.ConfirmButton.gameObject.SetActive(true);
        this.PassButton.gameObject.SetActive(false);
        this.FailButton.gameObject.SetActive(false);

        this.Explanation.gameObject.SetActive(true);
        this.imageParent.gameObject.SetActive(true);

        // Records the wrong answer, shows the explanation, then calls RejectTask. Completion waits
        // for the Confirm button.
        task.RejectTask();
    }

    void TaskCorrect()
    {
        // A correct answer stores userPassed and completes the task at once, without showing the
        // explanation.
        if (this.checklist != null)
            this.checklist.userPassed = true;
        task.CompleteTask();
    }

    void CompleteTask()
    {
        task.CompleteTask();
    }

    void PreviousTask()
    {
        task.CallPreviousTask();
    }

    void OnEnable()
    {

        // A checklist test hides the audio controls and plays nothing. checklist is null until
        // Init, so before Init this branch is skipped.
        if (this.checklist != null && task.isTest)
        {
            this.muteButton.gameObject.SetActive(false);
            this.unmuteButton.gameObject.SetActive(false);
            this.replayButton.gameObject.SetActive(false);
            return;
        }

        // Audio runs only when a mixer is assigned and exposes a readable "Volume" parameter. If
        // either is missing, nothing plays.
        if (this.descriptionMixer != null)
        {
            float mixerVolume;
            if (!this.descriptionMixer.GetFloat("Volume", out mixerVolume))
            {
                Debug.Log("CannotGetFloat");
                return;
            }

            Debug.Log("Volume " + mixerVolume);

            if ((bool)this.task)
            {
                // Stops the task's own audio first so it does not overlap this clip.
                this.task.StopAudio();
            }

            if (this.audioSrc.clip)
            {
                Debug.Log("AudioSource Has Clip: " + this.audioSrc.clip.name, this.audioSrc);
            }
            else
            {
                Debug.Log("AudioSource Missing Clip: ", this.audioSrc);
            }

            if (!this.playAudioOnAwake)
            {
                return;
            }

            // Starts the explanation clip half a second after the panel is enabled.
            this.audioSrc.PlayDelayed(0.5f);
        }
    }
}
