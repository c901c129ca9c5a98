/*
 * Base quiz component that keeps a list of QuizAnswer objects and exposes UnityEvents for the
 * quiz, collision, raycast and submit stages. Only AddAnswer, RemoveAnswer and ClearAllAnswers do
 * work here. The submit and select methods are empty virtual methods that derived classes can
 * override, and this class invokes none of the events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace OldQuiz
{
    public class QuizBehaviour : MonoBehaviour
    {
        [HeaderAttribute("Quiz Choices")]
        [HeaderAttribute("Quiz Events")]
        public UnityEvent OnQuizStart;
        public UnityEvent OnQuizFinished;

        [HeaderAttribute("Collision Events")]
        public UnityEvent OnAnswerAdded;

        [HeaderAttribute("Raycast Events")]
        public UnityEvent OnAnswerSelect;

        [HeaderAttribute("Misc Events")]
        public UnityEvent OnAnswerSubmit;
        /// <summary>
        /// Duplicates are allowed; RemoveAnswer drops only the first matching entry.
        /// </summary>
        List<QuizAnswer> answers = new List<QuizAnswer>();
        public virtual void SubmitAnswer()
        {

        }

        public virtual void SubmitAnswer(QuizAnswer answer)
        {

        }

        public virtual void AddAnswer(QuizAnswer answer)
        {
            answers.Add(answer);
        }

        public virtual void RemoveAnswer(QuizAnswer answer)
        {
            answers.Remove(answer);
        }

        public virtual void SelectAnswer(QuizAnswer answer)
        {

        }

        public virtual void ClearAllAnswers()
        {
            answers.Clear();
        }
    }
}
