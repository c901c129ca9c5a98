/*
 * Serializable quiz question that adds one boolean answer property.
 */
using System;

namespace OldQuiz.Questions
{
    [Serializable]
    public class TrueFalse : QuizQuestion
    {
        public bool answer
        {
            get; set;
        }
    }
}
