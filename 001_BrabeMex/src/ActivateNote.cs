/*
 * Waits nine seconds after the scene starts, then asks the notebook tracker to show the note whose
 * index is set in the inspector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivateNote : MonoBehaviour
{
    [SerializeField] private NotebookTracker notebookTracker;
    [SerializeField] private int FirstNote;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(ActivateFirstNote());
    }

    private IEnumerator ActivateFirstNote()
    {
        yield return new WaitForSeconds(9f);

        notebookTracker.WriteNote(FirstNote);
    }
}
