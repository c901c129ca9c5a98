/*
 * Forwards a submit, such as from a UI event, to one assigned question, and logs an error instead
 * when none is set.
 */
using UnityEngine;

public class ActionBasedQuizSubmitter : MonoBehaviour
{
    [SerializeField] private ActionBasedQuizQuestion targetQuestion;
    
    public void SubmitQuestion()
    {
        if (!targetQuestion)
        {
            Debug.LogError("YOU GOTTA PUT IN A QUESTION. " + name);
            return;
        }
        
        targetQuestion.Submit();
    }
}
