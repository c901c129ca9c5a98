/*
 * Serializable data for one quiz question: its type, prompt, point value and an options array that
 * the Inspector shows only for MultipleChoice.
 */
using NaughtyAttributes;
using UnityEngine;

namespace OldQuiz
{
    [System.Serializable]
    public class QuizQuestion
    {
        private enum GradeType 
        {
            OnlyOneOptionCorrect,
            MultipleOptionsCorrect_NeedToSelectAll,
            MultipleOptionsCorrect_PartialCredit,
        }

        public enum QuestionType
        {
            MultipleChoice,
            Matching,
            TrueFalse,
            ShortAnswer,
            Essay
        }

        public enum EnumerationType
        {
            Alphabetic,
            Numeric,
            RomanNumeral,
        }

        /// <summary>
        /// AllowNesting lets NaughtyAttributes drawers work when this class is nested in another
        /// serialized object.
        /// </summary>
        [AllowNesting] public QuestionType type;
        [AllowNesting] public string prompt;

        [AllowNesting, ShowIf("type", QuestionType.MultipleChoice)] public string[] options;

        /// <summary>
        /// Defaults to one point per question.
        /// </summary>
        [AllowNesting] public int possiblePoints = 1;
    }
}
