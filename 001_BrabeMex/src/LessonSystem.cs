/*
 * Runs a linear lesson as an array of LessonStep entries, each setting text, help arrow, Next
 * button, object activation and an event. Trigger calls advance only when they carry the current
 * step's stepTriggerID, while ChangeLessonStep and the parameterless IncrementLessonStep move
 * directly; all of them end in ChangeStep.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class LessonStep
{
    [SerializeField]
    public bool ShowHelpArrow;
    [SerializeField]
    public bool ShowNextButton;
    [SerializeField]
    public bool IncorrectSound;
    [SerializeField]
    public Transform ArrowSpawnLocation;
    [SerializeField]
    public List<GameObject> grabbableObjects;
    [SerializeField]
    public List<GameObject> ungrabbableObjects;
    [SerializeField]
    public int stepTriggerID;
    [TextArea(4, 10)]
    public string lessonStepContent;
    public string translationKey;
    public UnityEvent unityEvent;
}

public class LessonSystem : MonoBehaviour
{
    [SerializeField]
    private bool useTranslationHandler;

    [SerializeField]
    private AudioSource correctAudio;
    [SerializeField]
    private AudioSource incorrectAudio;
    
    [SerializeField]
    private GameObject helpArrow;
    [SerializeField]
    private TextMeshProUGUI lessonText;
    [SerializeField]
    private GameObject NextButton;
    
    public LessonStep[] lessonSteps;

    public int step;

    private bool changeStep;

    // Start is called before the first frame update
    void Start() {
        step = 0;
        ChangeStep();
    }

    public bool IncrementLessonStep(int stepTriggerID) {
        // Only the current step's ID counts: if step 0 expects 5, a trigger sending 7 is ignored
        // and returns false.
        if (stepTriggerID == lessonSteps[step].stepTriggerID) {
            step++;
            ChangeStep();
            return true;
        }
        return false;
    }

    public void IncrementLessonStepEvent(int stepTriggerID) {
        if (stepTriggerID == lessonSteps[step].stepTriggerID) {
            step++;
            ChangeStep();
        }
    }

    public void ChangeLessonStep(int stepTriggerID) {
        // The argument is taken as a step index, not matched against stepTriggerID.
        step = stepTriggerID;
        ChangeStep();
    }

    public void IncrementLessonStep() {
        step++;
        ChangeStep();
    }

    private void ChangeStep()
    {
        // With 4 steps, step 6 becomes 3, so overshooting re-applies the last step instead of
        // indexing out of range.
        if (step > lessonSteps.Length - 1) {
            step = lessonSteps.Length - 1;
        }

        // Steps 0 and 1 are silent; from step 2 on, the correct sound plays unless the step sets
        // IncorrectSound.
        if (step > 1) // dont play sound at first of level lol
        {
            if (!lessonSteps[step].IncorrectSound && correctAudio != null)
            {
                correctAudio.Play();
            }
            else if (incorrectAudio != null)
            {
                incorrectAudio.Play();
            }
        }

        if (useTranslationHandler)
        {
            VXRLTranslationHandler.Translate(lessonText, lessonSteps[step].translationKey);
        }
        else
        {
            lessonText.text = lessonSteps[step].lessonStepContent;
        }

        if (lessonSteps[step].ShowHelpArrow)
        {
            helpArrow.SetActive(true);
            // The arrow floats 0.3 units above the step's ArrowSpawnLocation.
            helpArrow.transform.position = lessonSteps[step].ArrowSpawnLocation.transform.position + new Vector3(0, .3f, 0);
        }
        else
        {
            helpArrow.SetActive(false);
        }

        if (lessonSteps[step].ShowNextButton) {
            NextButton.SetActive(true);
        } else {
            NextButton.SetActive(false);
        }

        // Objects are only switched on or off as listed; earlier steps' changes are not undone, so
        // activation builds up over the lesson.
        if (lessonSteps[step].grabbableObjects.Count > 0)
        {
            foreach (var obj in lessonSteps[step].grabbableObjects)
            {
                obj.SetActive(true);
            }
        }

        if (lessonSteps[step].ungrabbableObjects.Count > 0)
        {
            foreach (var obj in lessonSteps[step].ungrabbableObjects)
            {
                obj.SetActive(false);
            }
        }

        // The step's event runs last, after text, arrow, button and objects are set.
        lessonSteps[step].unityEvent.Invoke();
    }


}
