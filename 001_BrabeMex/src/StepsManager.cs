using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows the steps of a lesson one at a time. The steps are this object's children, in order,
/// except those carrying StepManagerIgnore; at Start only the first is shown.
/// </summary>
public class StepsManager : MonoBehaviour
{
    public UnityEvent onPrevious;

    private readonly List<GameObject> steps = new List<GameObject>();
    private int current;

    private void Awake()
    {
        foreach (Transform child in transform)
        {
            if (child.GetComponent<StepManagerIgnore>() == null)
            {
                steps.Add(child.gameObject);
            }
        }
    }

    private void Start()
    {
        Show(0);
    }

    /// <summary>
    /// Shows the next step; on the last step nothing changes.
    /// </summary>
    public void Next()
    {
        if (current < steps.Count - 1)
        {
            Show(current + 1);
        }
    }

    /// <summary>
    /// Raises onPrevious, then shows the step before this one; on the first step nothing changes.
    /// </summary>
    public void Previous()
    {
        if (current > 0)
        {
            onPrevious?.Invoke();
            Show(current - 1);
        }
    }

    private void Show(int index)
    {
        current = index;
        for (int i = 0; i < steps.Count; i++)
        {
            if (i != index) { steps[i].SetActive(false); }
        }
        if (index < steps.Count) { steps[index].SetActive(true); }
    }
}
