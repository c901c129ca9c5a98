/*
 * Counts LabelComplete calls and raises OnComplete on the fourth call and on every call after it.
 */
using UnityEngine;
using UnityEngine.Events;

public class RoboticsLesson1Complete : MonoBehaviour
{
    private int index = 0;

    public UnityEvent OnComplete;

    public void LabelComplete()
    {
        index++;
        if(index >= 4)
        {
            OnComplete.Invoke();
        }
    }
}
