/*
 * Abstract base for a user's answer to a quiz item, with an isAnswered flag, grading UnityEvents
 * and empty virtual Change, Grade and Reset methods.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace OldQuiz
{
    public abstract class QuizUserResponse : MonoBehaviour
    {
        public bool isAnswered { get; set; }
        public UnityEvent onGraded;
        public UnityEvent onGradedCorrect;
        public UnityEvent onGradedWrong;
        public UnityEvent onResetGrade;
        public virtual void Change() { }
        public virtual void Grade() { }
        public virtual void Reset() { }
    }
}
