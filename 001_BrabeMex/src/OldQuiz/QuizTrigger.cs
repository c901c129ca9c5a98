using UnityEngine;
using UnityEngine.Events;

namespace OldQuiz
{
    public class QuizTrigger : MonoBehaviour
    {
        public UnityEvent<QuizAnswer> OnAnswerEnter;
        public UnityEvent<QuizAnswer> OnAnswerExit;

        QuizAnswer currentAnswer;

        private void OnTriggerEnter(Collider other)
        {
            // Each trigger entry overwrites currentAnswer when the collider has a
            // QuizAnswer.
            if (other.TryGetComponent<QuizAnswer>(out QuizAnswer answer))
            {
                currentAnswer = answer;
                OnAnswerEnter?.Invoke(currentAnswer);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            //If the GameObject that left the collision is the current answer, it will trigger the exit method and
            //set the current answer value to null.
            if (currentAnswer != null && other.transform == currentAnswer.transform)
            {
                OnAnswerExit?.Invoke(currentAnswer);
                currentAnswer = null;
            }
        }
    }
}
