using UnityEngine;
using UnityEngine.Events;

namespace OldQuiz
{
    public class QuizCollision : MonoBehaviour
    {
        public UnityEvent<QuizAnswer> OnAnswerEnter;
        public UnityEvent<QuizAnswer> OnAnswerExit;

        QuizAnswer currentAnswer;

        private void OnCollisionEnter(Collision collision)
        {
            // The first answer touched is tracked until it leaves; colliders without a
            // QuizAnswer are ignored.
            if (currentAnswer == null && collision.transform.TryGetComponent<QuizAnswer>(out QuizAnswer answer))
            {
                currentAnswer = answer;
                OnAnswerEnter?.Invoke(currentAnswer);
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            //If the GameObject that left the collision is the current answer, it will trigger the exit method and
            //set the current answer value to null.
            if (currentAnswer != null && collision.transform == currentAnswer.transform)
            {
                OnAnswerExit?.Invoke(currentAnswer);
                currentAnswer = null;
            }
        }
    }
}
