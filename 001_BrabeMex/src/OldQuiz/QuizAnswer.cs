/*
 * Marks an object as a quiz answer and holds its text.
 */
using UnityEngine;

namespace OldQuiz
{
    public class QuizAnswer : MonoBehaviour
    {
        [TextArea(8, 6)]
        public string answer;
    }
}
