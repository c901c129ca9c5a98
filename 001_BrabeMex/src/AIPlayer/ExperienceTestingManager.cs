/*
 * Holds inspector settings for test runs: a testing flag, a chosen experience, an optional ID, and
 * example JSON assets with an index into them. The only behaviour shown is mapping each
 * ExperienceName value to a fixed ID string and an inspector button that just logs a warning.
 */
using TriLibCore.Utils;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine;
using EstradaUnity.NexusAPI.NexusClasses;
using EstradaUnity.NexusAPI;
using BrabeMex.Startup;
using Estrada;

namespace AIPlayer
{
    public class ExperienceTestingManager : MonoBehaviour
    {
        public bool testingMode;

        /// <summary>
        /// Unity serializes enum fields by their numeric value, so this choice follows the order of
        /// ExperienceName.
        /// </summary>
        public ExperienceName experienceName;
        private const string TranscriptKeyPrefix = "ConversationTranscript_";
        public string experienceId = "";
        private string textSessionId = "52f604d7-9018-48a7-b100-1167acf51b0e";

        // Demonstration JSON Assets
        public bool useExampleJson;
        public int exampleJsonIndex;
        public TextAsset[] exampleJsonAssets;

        void Start()
        {
        }

        /// <summary>
        /// NaughtyAttributes turns this method into an inspector button. It only logs a warning and
        /// removes nothing.
        /// </summary>
        [Button("Remove All Locally Saved Conversations")]
        public void RemoveAllLocallySavedConversations()
        {
            Debug.LogWarning("RemoveAllLocallySavedConversations is only supported in the Windows Editor.");
        }

        /// <summary>
        /// No explicit values are given, so the numbers in the trailing comments are the default
        /// 0–9 order. Reordering or inserting members changes what saved scenes and prefabs select.
        /// </summary>
        public enum ExperienceName
        {
            LessonBreakingTest, // 0 - BREAKING LESSON TEST
            LessonObjectTest, // 1
            LessonPictureTest, //2
            LessonLawsOfMotion, //3
            LessonUpdatedLawsOfMotion, //4
            LessonArabicTest, //5
            ConversationInPersonTest, //6
            ConversationAtHomeTest, //7
            VietnameseTest, //8
            KathleenTest, //9
        }

    /// <summary>
    /// Each enum member has a matching case. A value outside the enum, such as a cast integer,
    /// reaches the end and gets null.
    /// </summary>
    private string GetExperienceId(ExperienceName experienceName)
        {
            switch (experienceName)
            {
                case ExperienceName.LessonBreakingTest:
                    return "q-8L419UMDS-y2VN4nMOEVXe0HwZjRWy";
                case ExperienceName.LessonObjectTest:
                    return "PNKx_ZSK3QvIPBxY7ZNYthJJ4NkzAzFT";
                case ExperienceName.LessonPictureTest:
                    return "sri6Z0t5i5E6l8Cy9aahEmKIFFSynK8i";
                case ExperienceName.LessonLawsOfMotion:
                    return "U_w13zMegveHYVuibz438UfjwhCm7U9L";
                case ExperienceName.LessonUpdatedLawsOfMotion:
                    return "-K9Q1nsBmg5KtwFxeC1VmdcSUHOwdV1f";
                case ExperienceName.LessonArabicTest:
                    return "ApHu7kT8wa4lIbOOyjPxbdSy1v8yFTC-";
                case ExperienceName.ConversationInPersonTest:
                    return "L94hWm8hNgJ94O0nkgllJZXQk_UukLhH";
                case ExperienceName.ConversationAtHomeTest:
                    return "AUnHfFWvNbnN3SCyrrw6HDYzlDT45Bqo";
                case ExperienceName.VietnameseTest:
                    return "oz9sVR54j_t-jSQMM1aW-_pMOUJi7heL";
                case ExperienceName.KathleenTest:
                    return "1XQJNkN-Sk_SipwNG5JMzHdndOpyfgud";

            }
            return null;
        }
    }
}
