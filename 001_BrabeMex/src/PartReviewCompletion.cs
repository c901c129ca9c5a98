/*
 * Fires OnComplete once every toggle in tractorToggles has changed value at least once, in either
 * direction. After that point, every further change fires it again, because the count stays equal
 * to the toggle count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; 
using UnityEngine.Events;

public class PartReviewCompletion : MonoBehaviour
{ 
    [SerializeField] private Toggle[] tractorToggles;

    List<Toggle> togglesAlreadyClicked = new List<Toggle>();


    public UnityEvent OnComplete;
    // Start is called before the first frame update

    void Start()
    {
        foreach (Toggle toggle in tractorToggles)
        {
            Toggle capturedToggle = toggle;
            capturedToggle.onValueChanged.AddListener((newValue) =>
            {
                ClickToggle(capturedToggle, newValue);
            });
        }
    }

    void ClickToggle(Toggle capturedToggle, bool newValue)
    {
        // Each toggle is counted only once however often it changes. If the same toggle appears
        // twice in tractorToggles, the count can never reach Length.
        if (!togglesAlreadyClicked.Contains(capturedToggle))
        {
            togglesAlreadyClicked.Add(capturedToggle);
        }

        if(togglesAlreadyClicked.Count == tractorToggles.Length) 
        {
            OnComplete?.Invoke();
        }
    }
}
