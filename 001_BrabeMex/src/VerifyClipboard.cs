/*
 * Fires an event and logs the task as finished once every listed clipboard answer is correct, and
 * a separate event when the first listed answer is correct.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class VerifyClipboard : MonoBehaviour
{
    public string taskName;
    public UnityEvent onVerify;
    public UnityEvent onVerifyFirst;
    public List<ClipboardAnswers> answers;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CheckIfAllCorrect()
    {
        // An empty list counts as all correct.
        foreach (ClipboardAnswers answer in answers)
        {
            if (!answer.correct)
            {
                return;
            }
        }
        onVerify.Invoke();
        
        LabReport.Instance.AddWithTimeStamp("Student finished " + taskName + "\n");
    }
    
    public void CheckIfFirstCorrect()
    {
        // Depends on list order: only the first entry is checked.
        if (answers[0].correct)
        {
            onVerifyFirst.Invoke();
        }
    }
}
