/*
 * An answer with its correctness flag, and a grade summary of percentage and question counts.
 */
namespace OldQuiz
{
    public struct AnswerOption
    {
        public string Answer;
        public bool IsCorrect;
    }

    public struct Grade
    {
        public float percentage;
        public int totalQuestions;
        public int numberAnswered;
        public int numberCorrect;
        public int numberLeft;
    }
}
