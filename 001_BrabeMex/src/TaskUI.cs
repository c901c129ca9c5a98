/*
 * Drives the panel for one GameTask. Init binds the task once, subscribes to its completion,
 * availability, priming and stop-audio events, fills the title and description through
 * VXRLTranslationHandler, and wires the answer buttons. Availability sets the animator's Available
 * flag and plays the description clip after a half-second delay. Completion cancels that delay,
 * stops the clip and hides the answer panel. RefreshInteractionPanel recomputes panel visibility
 * after each event, OnDisable and OnEnable drop and re-add the subscriptions, and Update lowers
 * the mixer's MasterVolume while the clip plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;


public class TaskUI : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;

    public GameObject DescriptionButton;
    public GameObject PassFailPanel;
    public Button PassButton;
    public Button FailButton;
    public Button ContinueButton;

    public AudioSource audioSrc;
    public UnityEngine.Audio.AudioMixer engineAudioMixer;

    private GameTask task;
    private Animator animator;
    private const string ANIM_PARAM_NAME_DESCRIPTION = "Description";
    private const string ANIM_PARAM_NAME_AVAILABLE = "Available";
    private int animParamHashAvailable;
    private int animParamHashDescription;

    private bool initialized = false;
    private Checklist checklist;

    private Coroutine delayAudio;
    private bool userAnswered = false;

    /// <summary>
    /// Write-only, and ignored before Init, because the animator and its parameter hashes are only
    /// set there.
    /// </summary>
    public bool SetAvailable
    {
        set
        {
            if (!initialized) { return; }

            animator.SetBool(animParamHashAvailable, value);
        }
    }

    public void OnDisable()
    {
        if (initialized)
        {
            Debug.Log($"UNSUBSCRIBING TO TASK EVENTS: From {gameObject.name} : TaskUI OnDisable");
            UnsubscribeFromTask();
        }

    }

    private void SubscribeToTask()
    {
        task.OnComplete += TaskCompleted;
        task.OnAvailable += TaskAvailable;
        task.OnPrime += TaskPrimed;
        task.OnStopAudio += StopAudio;
    }

    private void UnsubscribeFromTask()
    {
        task.OnComplete -= TaskCompleted;
        task.OnAvailable -= TaskAvailable;
        task.OnPrime -= TaskPrimed;
        task.OnStopAudio -= StopAudio;
    }

    /// <summary>
    /// A second call returns false without changes, so events and button listeners are added at
    /// most once per instance.
    /// </summary>
    public bool Init(GameTask task)
    {
        if (initialized) { return false; }
        this.task = task;
        // Stays null when the task has no Checklist; that null decides how SubmitCorrect and
        // SubmitIncorrect behave and whether RefreshInteractionPanel can show the panel.
        checklist = task.GetTaskComponent<Checklist>();

        Debug.Log($"SUBBING TO TASK EVENTS: From {gameObject.name} : TaskUI Init");
        SubscribeToTask();
       
        animator = GetComponent<Animator>();
        animParamHashAvailable = Animator.StringToHash(ANIM_PARAM_NAME_AVAILABLE);
        animParamHashDescription = Animator.StringToHash(ANIM_PARAM_NAME_DESCRIPTION);

        if (task.data != null)
        {
            VXRLTranslationHandler.Translate(Title, task.GetTitleTranslation());
            if(task.GetField(Field.Attribute.Description, out DialogueField descriptionField))
            {
                VXRLTranslationHandler.Translate(Description, task.GetFieldTranslation(Field.Attribute.Description));
                // The clip is only assigned when the task has a Description field; otherwise
                // audioSrc keeps whatever clip it already had.
                audioSrc.clip = descriptionField.value.clip;

            }
        }

        // Set before SetActive(true) so that OnEnable, if activation triggers it, already sees an
        // initialized panel.
        initialized = true;

        //Refresh values for UI displaying task info
        gameObject.SetActive(true);
        PassFailPanel.SetActive(false);

        // The correct button follows the checklist's Passes flag: when Passes is false, pressing
        // Fail counts as correct and Pass counts as incorrect.
        if (task.GetTaskComponent<Checklist>(out Checklist c))
        {

            if (c.Passes)
            {
                PassButton.onClick.AddListener(SubmitCorrect);
                FailButton.onClick.AddListener(SubmitIncorrect);
            }
            else
            {
                PassButton.onClick.AddListener(SubmitIncorrect);
                FailButton.onClick.AddListener(SubmitCorrect);
            }

            PassButton.gameObject.SetActive(true);
            FailButton.gameObject.SetActive(true);

            ContinueButton.gameObject.SetActive(false);
        }

        // Runs after the checklist block, so a standby task that also has a Checklist ends up
        // showing only the Continue button.
        if (task.Key == TaskComponent.Type.None)
        {
            Debug.Log($"Task is Standby {task.name}", this);
            ContinueButton.onClick.AddListener(SubmitCorrect);
            PassButton.gameObject.SetActive(false);
            FailButton.gameObject.SetActive(false);
            ContinueButton.gameObject.SetActive(true);
        }

        RefreshInteractionPanel();

        return true;
    }

    private void TaskCompleted(GameTask task)
    {
        Debug.Log("Task Completed: " + task.name);
        // Cancels a pending delayed play so the description cannot start after the task is done.
        if (delayAudio != null)
        {
            StopCoroutine(delayAudio);
            delayAudio = null;
        }
        GetComponent<CanvasController>().SetBoolFalse(ANIM_PARAM_NAME_DESCRIPTION);
        DescriptionButton.SetActive(true);


        Debug.Log("Setting PassFailPanel Active false for Task: " + task.name);
        
        RefreshInteractionPanel();
        audioSrc.Stop();
    }

    private void TaskAvailable(GameTask task)
    {
        SetAvailable = true;
        RefreshInteractionPanel();
        
        if (task.Completed) return;
        // Asks the task to stop audio before scheduling this panel's own clip.
        if(task && gameObject.activeInHierarchy) task.StopAudio();
        PlayAudioWithDelay(.5f); 
    }

    /// <summary>
    /// Restarts rather than stacks: any pending delay is cancelled, so repeated calls play the clip
    /// once, threshold seconds after the last call.
    /// </summary>
    private void PlayAudioWithDelay(float threshold)
    {
        if (!gameObject.activeInHierarchy) return;
        if (task.Completed) return;
        if (delayAudio != null)
        {
            StopCoroutine(delayAudio);
            delayAudio = null;
        }
        delayAudio = StartCoroutine(PlayAudioDelayed(threshold));
    }

    IEnumerator PlayAudioDelayed(float threshold)
    {
        float t = 0;
        // Counts scaled frame time, so at 60 fps a 0.5 threshold waits about 30 frames, and with a
        // timeScale of 0 the wait never ends.
        while (t < threshold)
        {
            t += Time.deltaTime;
            yield return null;
        }

        if (audioSrc.clip)
        {
            Debug.Log("AudioSource Clip: " + audioSrc.clip.name + " " + audioSrc.gameObject.activeInHierarchy.ToString());
        }
        // Checked again because the task can complete during the wait.
        if (!task.Completed)
        {
            audioSrc.Play();
        }
        // Cleared so later calls see that no delay is pending.
        delayAudio = null;
    }

    private void TaskPrimed(GameTask task)
    {
        if (animator != null)
        {
            animator.SetBool(animParamHashAvailable, false);
            animator.SetBool(animParamHashDescription, false);
        }

        DescriptionButton.SetActive(true);
        RefreshInteractionPanel();
    }

    public void DisableDescription()
    {
        if (animator != null)
        {
            animator.SetBool(animParamHashDescription, false);
        }

        DescriptionButton.SetActive(false);
    }

    public void SubmitCorrect()
    {
        Debug.Log("Submit Correct");
        // After a wrong answer userAnswered stays true, so a later correct submission still
        // completes the task but leaves userPassed false.
        if(checklist!= null && !userAnswered)
        {
            checklist.userPassed = true;
        }
        task.Completed = true;
    }

    public void SubmitIncorrect()
    {
        if (checklist != null)
        {
            checklist.userPassed = false;
            userAnswered = true; //makesure the correct only gets executed once
        }
        task.RejectTask();
    }


    public void StopAudio(GameTask task)
    {
        if (delayAudio != null)
        {
            StopCoroutine(delayAudio);
            delayAudio = null;
        }
        Debug.Log("Stop Audio");
        audioSrc.Stop();
    }

    private void RefreshInteractionPanel()
    {
        if (!initialized || task == null || PassFailPanel == null) return;

        bool checkListAvailable = checklist != null;
        bool standByTask = task.Key == TaskComponent.Type.None;

        // Example: an available, unfinished task with neither a Checklist nor Key None keeps the
        // panel hidden, and completion always hides it.
        bool show = task.Available && !task.Completed && (checkListAvailable || standByTask);
        PassFailPanel.SetActive(show);
    }

    void OnEnable()
    {
        if (initialized)
        {
            // Removing first keeps a single subscription when Init itself activates the panel.
            UnsubscribeFromTask();
            SubscribeToTask();
            // A completed task also gets the Available animator flag, so a re-enabled panel for a
            // finished task keeps that state.
            if (task.Available || task.Completed)
            {
                SetAvailable = true;
            }

            RefreshInteractionPanel();
        }
    }
    /// <summary>
    /// Tracks whether the mixer is currently lowered, so SetFloat is only called when playback
    /// starts or stops rather than every frame.
    /// </summary>
    bool set = false;

    private void Update()
    {
        if (engineAudioMixer != null)
        {
            if (audioSrc.isPlaying && !set)
            {
                engineAudioMixer.SetFloat("MasterVolume", -10);
                set = true;
            }
            else if (!audioSrc.isPlaying && set)
            {
                engineAudioMixer.SetFloat("MasterVolume", 0);
                set = false;
            }
        }
    }
}
