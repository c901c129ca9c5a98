/*
 * Swaps the letter quiz for the stop-bleeding quiz once, on the first frame the lesson reports
 * step 4; quizComplete keeps the swap from repeating.
 */
using UnityEngine;

public class ChangeActiveSceneObjects : MonoBehaviour
{
    [SerializeField] LessonSystem lessonSystem;
    [SerializeField] GameObject pressurePointLetterQuiz;
    [SerializeField] GameObject pressurePointStopBleedingQuiz;

    bool quizComplete = false;

    private void Update()
    {
        if(quizComplete == false && lessonSystem.step == 4)
        {
            quizComplete = true;
            pressurePointLetterQuiz.SetActive(false);
            pressurePointStopBleedingQuiz.SetActive(true);
        }
    }
}
