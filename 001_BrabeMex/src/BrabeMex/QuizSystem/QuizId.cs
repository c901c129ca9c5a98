/*
 * Builds random hyphen-joined ids from a fixed word list and keeps drawing until the result is not
 * in the caller's set of used ids. The set is only read, so the caller must add each returned id
 * for later calls to stay unique.
 */
using UnityEngine;

namespace BrabeMex.QuizSystem
{
    public static class QuizId
    {
        /// <summary>
        /// Word pool; each pick is independent, so one id can repeat a word.
        /// </summary>
        private static readonly string[] Parts =
        {
            "teacher", "student", "class", "school", "subject",
            "grade", "year", "semester", "lesson", "topic",
            "quiz", "question", "answer", "option", "correct",
            "incorrect", "submitted", "score", "time", "date",
            "duration", "start", "end", "result", "pass", "fail",
            "mark", "feedback", "comment", "note", "report",
            "summary", "progress", "performance", "improvement",
            "achievement", "recognition", "award", "prize", "certificate",
            "trophy", "medal", "badge", "ribbon", "star", "apple",
            "banana", "orange", "grape", "strawberry", "watermelon",
            "pineapple", "kiwi", "mango", "pear", "peach",
            "plum", "cherry", "blueberry", "raspberry", "blackberry",
            "cranberry", "pomegranate", "avocado", "tomato",
            "potato", "carrot", "broccoli", "cauliflower",
            "cabbage", "lettuce", "spinach", "kale", "arugula",
            "beet", "radish", "turnip", "onion", "garlic",
            "ginger", "turmeric", "cinnamon", "nutmeg", "cloves",
            "cardamom", "cumin", "coriander", "fennel", "mustard",
            "pepper", "salt", "sugar", "honey", "maple", "syrup",
            "milk", "butter", "cheese", "yogurt", "cream", "ice",
            "cake", "cookie", "biscuit", "bread", "bun", "roll",
            "bagel", "muffin", "pancake", "waffle", "toast", "book",
            "pen", "pencil", "ruler", "calculator", "computer",
            "laptop", "tablet", "smartphone", "headphones",
            "earphones", "speaker", "microphone", "camera", "television", "radio"
        };

        /// <summary>
        /// usedIds must not be null, since Contains is called on it for every attempt.
        /// </summary>
        public static string GetRandomId(System.Collections.Generic.HashSet<string> usedIds)
        {
            string randomId = "";

            do
            {
                for (int i = 0; i < 3; i++)
                {
                    // Unity's integer Random.Range excludes its upper bound, so indices run from 0
                    // to Parts.Length - 1. A first pass builds, for example, "apple-pen-kiwi-".
                    randomId += Parts[UnityEngine.Random.Range(0, Parts.Length)] + "-";
                }

                // Drops the trailing hyphen left by the last pick, giving "apple-pen-kiwi".
                randomId = randomId.TrimEnd('-');
            } while (usedIds.Contains(randomId));

            return randomId;
        }
    }
}
