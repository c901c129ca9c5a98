/*
 * Shows the current assignment from an AssigmentManager as a title, a one-based index out of a
 * total, and a vertical list of task rows cloned from a template, and scrolls that list so the
 * current task sits at the top. Init subscribes UpdateAssigment and ScrollToPos to the manager's
 * update callbacks, and from then on the manager drives the display. Both handlers read the stored
 * manager and the row list, so Init must run before either fires. Scroll coroutines are started
 * and stopped on the manager rather than on this component. OnEnable resyncs the scroll position
 * and the mute and unmute buttons.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class AssignmentDisplay : MonoBehaviour
{
    private AssigmentManager assigmentManager;

    [SerializeField]
    private TextMeshProUGUI assigmentTitle;

    [SerializeField]
    private TextMeshProUGUI assignmentIndex;

    [SerializeField]
    private TextMeshProUGUI assignmentTotal;

    [SerializeField]
    private RectTransform contentTransform;

    [SerializeField]
    private Button muteButton;
    
    [SerializeField]
    private Button unmuteButton;

    [SerializeField]
    private UnityEngine.Audio.AudioMixer descriptionMixer;

    [SerializeField]
    private TaskUI templateTask;

    [SerializeField]
    private float speed = 2;

    private List<TaskUI> taskUIs = new List<TaskUI>();

    private Transform listTransform;

    private bool initialized;

    private Coroutine scrollRoutine;

    /// <summary>
    /// Any call after the first returns false without subscribing again, so the handlers are
    /// attached at most once per display.
    /// </summary>
    public bool Init(AssigmentManager assigmentManager)
    {
        if (initialized)
            return false;
        
        this.assigmentManager = assigmentManager;
        assigmentManager.updateDisplaysAssignment += UpdateAssigment;
        assigmentManager.updateDisplaysTask += ScrollToPos;

        assignmentTotal.text = assigmentManager.NumAssignments.ToString();

        // Cloned rows are parented under the template's parent, so they share the template's
        // layout container.
        listTransform = templateTask.transform.parent;
        // If the assignment started before this display was initialised, the list is built now
        // instead of waiting for the next update event.
        if (assigmentManager.CurrentAssignment.started)
        {
            UpdateAssigment(assigmentManager.CurrentAssignment);
        }

        initialized = true;
        return true;
    }

    /// <summary>
    /// Rebuilds the list: it stops any running slide, resets the content offset, destroys the old
    /// rows, clones one row per task, and then jumps straight to the current task.
    /// </summary>
    public void UpdateAssigment(Assignment assignment)
    {
        if (scrollRoutine != null)
        {
            assigmentManager.StopCoroutine(scrollRoutine);
            scrollRoutine = null;
        }
        contentTransform.anchoredPosition = Vector2.zero;
        
        assigmentTitle.text = assignment.Name;
        assignmentIndex.text = (assigmentManager.CurrentAssignmentIndex + 1).ToString();

        Debug.Log("taskUIs Count: from assignmentDisplay: " + taskUIs.Count.ToString() + " BEFORE CLEAR");
        // The old rows are destroyed and the list is cleared before cloning, so rows never pile up
        // across assignments.
        for (int i = taskUIs.Count - 1; i >= 0; i--)
        {
            Destroy(taskUIs[i].gameObject);
        }
        taskUIs.Clear();
        Debug.Log("taskUIs Count: from assignmentDisplay: " + taskUIs.Count.ToString() + " AFTER CLEAR");

        for (int i = 0; i < assignment.tasks.Count; i++)
        {
            GameTask task = assignment.tasks[i];
            var ui = Instantiate(templateTask.gameObject, listTransform).GetComponent<TaskUI>();
            taskUIs.Add(ui);
            ui.Init(task);
        }

        // The offset is the row height times the current task index. For example, a height of 80
        // and an index of 2 give y = 160, which puts the third row at the top. The height comes
        // from the first row, so the assignment needs at least one task here.
        contentTransform.anchoredPosition = new Vector2(0, (taskUIs[0].Title.transform.parent as RectTransform).sizeDelta.y * assigmentManager.CurrentAssignment.CurrentTaskIndex);
    }

    /// <summary>
    /// Snaps to the previous task's offset (index minus 1) and then animates one row height onward,
    /// so each advance shows a one-row slide. For example, with index 3 and height 80 it snaps to
    /// 160 and slides to 240.
    /// </summary>
    public void ScrollToPos()
    {
        int idx = assigmentManager.CurrentAssignment.CurrentTaskIndex-1;
        if (scrollRoutine != null)
            assigmentManager.StopCoroutine(scrollRoutine);
        contentTransform.anchoredPosition = new Vector2(0, (taskUIs[0].Title.transform.parent as RectTransform).sizeDelta.y * idx);
        scrollRoutine = assigmentManager.StartCoroutine(ScrollRoutine());
    }

    /// <summary>
    /// t grows by deltaTime times speed each frame, so a speed of 2 makes the slide last about half
    /// a second. Lerp clamps t at 1, so the last frame lands exactly on endPos.
    /// </summary>
    private IEnumerator ScrollRoutine()
    {
        Vector2 startPos = contentTransform.anchoredPosition;
        Vector2 endPos = startPos + new Vector2(0, (taskUIs[0].Title.transform.parent as RectTransform).sizeDelta.y);

        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * speed;
            contentTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
            yield return null;
        }
    }

    /// <summary>
    /// When shown again, the display replays the slide to the current task. It then picks which
    /// mute button to show from the mixer's exposed "Volume" parameter.
    /// </summary>
    private void OnEnable()
    {
        if (initialized && assigmentManager.CurrentAssignment.started)
        {
            ScrollToPos();
        }
        float value;
        if (descriptionMixer && descriptionMixer.GetFloat("Volume", out value))
        {
            // A volume below 0.5 counts as muted, so only the unmute button is shown.
            if(value < 0.5)
            {
                unmuteButton.gameObject.SetActive(true);
                muteButton.gameObject.SetActive(false);
            }
            else
            {
                muteButton.gameObject.SetActive(true);
                unmuteButton.gameObject.SetActive(false);
            }
        }
        else
        {
            Debug.Log("CannotGetFloat");
        }
    }  
}
