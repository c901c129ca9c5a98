/*
 * Starts the quiz named by quizId through QuizManager.StartQuiz when DoReset is called, logging
 * the call and whether the manager then reports it started; manager-ready events are only logged.
 */
using UnityEngine;
using BrabeMex.QuizSystem;

public class ActionBasedQuizStarter : MonoBehaviour
{
    public string quizId;

    void OnEnable()
    {
        QuizManager.QuizManagerReadyEvent += QuizManager_ManagerReadyEvent;
    }

    private void QuizManager_ManagerReadyEvent(QuizManager obj)
    {
        Debug.Log("MANAGER READY: " + quizId);
    }

    public void DoReset()
    {
        Debug.Log("START QUIZ: " + quizId);
        QuizManager.StartQuiz(quizId, null, true);
        
        Debug.Log(quizId + " STARTED: " + QuizManager.GetInstance(quizId).HasStarted);
    }
}
