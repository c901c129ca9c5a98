/*
 * Abstract base for quiz graders. Subclasses implement Begin, UpdateGrade and Reset, while End
 * copies currentGrade into finalGrade.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace OldQuiz
{
    public abstract class QuizManager : MonoBehaviour
    {
        [SerializeField] protected float minimumPassingGrade = 0.7f;
        public Grade currentGrade { get; set; }
        public Grade finalGrade { get; set; }
        public UnityEvent<string> onGradeUpdated;
        public UnityEvent onQuizComplete;
        // Called by the Questions.
        public abstract void Begin();
        /// <summary>
        /// Only takes a snapshot of the grade; it raises no events and leaves inSession unchanged.
        /// </summary>
        public virtual void End() => finalGrade = currentGrade;
        public abstract void UpdateGrade();
        public abstract void Reset();
        public bool inSession { get; set; } = false;
    }
}
