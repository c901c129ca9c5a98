using System;
using UnityEngine;

namespace BrabeMex.QuizSystem
{
    [Serializable]
    public sealed class QuizFilter
    {
        public enum FilterMode
        {
            LESS_THAN,
            GREATER_THAN,
            EXACTLY
        }
        
        [SerializeField] private int questionCount;
        [SerializeField] private int answerCount;

        [SerializeField] private FilterMode questionFilterMode;
        [SerializeField] private FilterMode answerFilterMode;
        
        public QuizFilter(int questionCount, FilterMode questionFilterMode, int answerCount, FilterMode answerFilterMode)
        {
            this.questionCount = questionCount;
            this.questionFilterMode = questionFilterMode;
            this.answerCount = answerCount;
            this.answerFilterMode = answerFilterMode;
        }

#if !VXRL
        /// <summary>
        /// Check if a quiz matches this filter
        /// </summary>
        /// <param name="quiz"></param>
        /// <returns></returns>
        public bool Matches(Quiz quiz)
        {
            switch (questionFilterMode)
            {
                case FilterMode.LESS_THAN when quiz.questions.Length >= questionCount:
                case FilterMode.GREATER_THAN when quiz.questions.Length <= questionCount:
                case FilterMode.EXACTLY when quiz.questions.Length != questionCount:
                    return false;
            }

            var biggestQuestion = quiz.GetBiggestQuestion();
            int answerCountOfQuestion = biggestQuestion.answers.Length;

            switch (answerFilterMode)
            {
                case FilterMode.LESS_THAN when answerCountOfQuestion >= answerCount:
                case FilterMode.GREATER_THAN when answerCountOfQuestion <= answerCount:
                case FilterMode.EXACTLY when answerCountOfQuestion != answerCount:
                    return false;
            }

            return true;
        }
#endif
    }
}
