/*
 * Shows labeling boxes one at a time and fires complete after the last box has been matched with
 * its correct label.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class AnatomyManager : MonoBehaviour
{
    public List<GameObject> anatomyBoxes;

    public UnityEvent complete;
    void Start()
    {
        foreach (GameObject box in anatomyBoxes)
        {
            box.SetActive(false);
        }

        // Requires at least one box; only the first starts visible.
        anatomyBoxes[0].SetActive(true);
    }

    public void AnatomyIteration()
    {
        // Ends as the index of the last active box in list order, or 0 when none is active.
        int i = 0;

        foreach (GameObject box in anatomyBoxes)
        {
            if (box.activeInHierarchy)
                i = anatomyBoxes.IndexOf(box);
        }

        if (anatomyBoxes[i].GetComponentInChildren<CheckAnatomy>().matchingLabel != null)
        {
            Debug.Log(anatomyBoxes[i].GetComponentInChildren<CheckAnatomy>().matchingLabel.name);
            // The label is looked up before its box is hidden: a hidden box finds no CheckAnatomy.
            anatomyBoxes[i].GetComponentInChildren<CheckAnatomy>().matchingLabel.gameObject.SetActive(false);
            anatomyBoxes[i].gameObject.SetActive(false);
            i++;

            if (i < (anatomyBoxes.Count))
                anatomyBoxes[i].gameObject.SetActive(true);

            // Example: with three boxes, matching the box at index 2 makes i equal 3, so no box is
            // shown and complete fires.
            if (i == anatomyBoxes.Count)
            {
                complete?.Invoke();
            }
        }
    }

}
