/*
 * Sorts quiz event flags into global and question-scoped ones. QuizEvents uses it to hide its
 * question filter in the inspector and to skip that filter for global events.
 */
namespace BrabeMex.QuizSystem
{
    public static class EventTypeExtensions
    {
        /// <summary>
        /// Returns true if any of the six global bits is set, so QUIZ_START | NEW_QUESTION counts
        /// as global. A zero mask or one with only question bits returns false.
        /// </summary>
        public static bool IsGlobal(this QuizEvents.EventType value)
        {
            if (value.HasFlag(QuizEvents.EventType.QUIZ_MANAGER_READY))
            {
                return true;
            }

            if (value.HasFlag(QuizEvents.EventType.QUIZ_START))
            {
                return true;
            }

            if (value.HasFlag(QuizEvents.EventType.QUIZ_COMPLETE))
            {
                return true;
            }

            if (value.HasFlag(QuizEvents.EventType.QUIZ_RESET))
            {
                return true;
            }

            if (value.HasFlag(QuizEvents.EventType.FILE_SET))
            {
                return true;
            }

            if (value.HasFlag(QuizEvents.EventType.LATE_START))
            {
                return true;
            }

            return false;
        }
    }
}
