/*
 * Runs one quiz card. It fills in the question and answer buttons and checks the chosen index
 * against correctAnswer. On a correct answer it turns the border green, plays a sound and, after a
 * short delay, resumes the lesson and hides itself. A wrong answer only recolors the border and
 * plays a sound, so the player can pick again. For a true/false card whose question has non-ASCII
 * characters, it asks a language model through the platform proxy for True and False labels in the
 * question's language, and falls back to English labels if the query token, the request or the
 * reply fails.
 */
using UnityEngine;
using RTLTMPro;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Text;

namespace AIPlayer
{
    public class LessonQuestion : MonoBehaviour
    {
        /// <summary>
        /// Color takes 0..1 floats, so these values are given as 0..255 bytes and converted.
        /// </summary>
        public Color correctColor = new Color32(62, 207, 61, 255);
        public Color incorrectColor = new Color32(202, 49, 47, 255);

        /// <summary>
        /// Shared across all questions, so at most one token refresh runs at a time. A finished
        /// task is replaced by a new refresh when needed.
        /// </summary>
        static Task<bool> s_refreshQueryTokenOnceTask;
        /// <summary>
        /// A valid token skips the shared task entirely and returns a completed true without
        /// touching s_refreshQueryTokenOnceTask.
        /// </summary>
        static Task<bool> EnsureQueryTokenOnceAsync()
        {
            if (RestUtility.HasValidQueryToken()) return Task.FromResult(true);
            if (s_refreshQueryTokenOnceTask == null || s_refreshQueryTokenOnceTask.IsCompleted)
                s_refreshQueryTokenOnceTask = RestUtility.RefreshQueryToken();
            return s_refreshQueryTokenOnceTask;
        }

        bool questionAnsweredCorrectly = false;

        public RTLTextMeshPro questionText;
        public List<GameObject> answerButtons;
        public List<RTLTextMeshPro> answerTexts;

        [Header("Audio/Visual References")]
        public Image borderImage;
        public AudioSource audioSrc;
        public AudioClip correctSound;
        public AudioClip incorrectSound;

        public int correctAnswer;
        public bool custom;
        bool isTFQuestion;

        public int nodeIndex;

        Color ogColor;
        void Awake()
        {
            // The border color at load is kept so OnEnable can undo the green or red from a
            // previous answer when the card is shown again; Awake runs before the first OnEnable,
            // so ogColor is set in time.
            ogColor = borderImage.color;
        }

        void OnEnable()
        {
            borderImage.color = ogColor;
        }

        void CorrectAnswer()
        {
            borderImage.color = correctColor;
            audioSrc.PlayOneShot(correctSound);

            StartCoroutine(DelayResumeLesson());
        }

        IEnumerator DelayResumeLesson()
        {
            // The pause keeps the green border and the sound visible before the lesson resumes and
            // the card deactivates.
            yield return new WaitForSeconds(0.95f);
            LessonManager.Instance.ResumeLesson(internalResume: true, pauseEventResume: true);
            gameObject.SetActive(false);
        }

        void IncorrectAnswer()
        {
            borderImage.color = incorrectColor;
            audioSrc.PlayOneShot(incorrectSound);
        }

        public void SubmitAnswer(int index)
        {
            // On true/false cards, index 0 is the True button and index 1 is the False button.
            if (index == correctAnswer)
            {
                CorrectAnswer();
            }
            else
            {
                IncorrectAnswer();
            }
        }

        // Sets the question text and answers, hides the remaining buttons
        public void SetMultipleChoiceQuestion(int correct, JToken answers, string question, int nodeIndex)
        {
            isTFQuestion = false;
            this.nodeIndex = nodeIndex;

            questionText.text = TextUtility.NormalizeText(question);

            List<string> answerTextList = answers.ToObject<List<string>>();

            int answerCount = 0;

            // Empty or null answers are dropped and the rest are packed into the first slots; for
            // example, ["A", "", "C"] fills slots 0 and 1 and hides buttons 2 to 4.
            foreach (string answer in answerTextList)
            {
                if(!string.IsNullOrEmpty(answer))
                {
                    answerTexts[answerCount].text = TextUtility.NormalizeText(answer);
                    answerCount++;
                }
            }

            // The card is laid out for five buttons, so answerButtons needs at least five entries
            // and answerTexts needs at least as many as there are non-empty answers.
            for(int i = answerCount; i < 5; i++)
            {
                answerButtons[i].gameObject.SetActive(false);
            }

            correctAnswer = correct;
        }

        // Sets a true or false question texts
        // Localization is attempted but first validated for a valid translation
        public async void SetTrueFalseQuestion(int correct, string question, int nodeIndex)
        {
            isTFQuestion = true;
            string model = "gpt-4o-mini";
            this.nodeIndex = nodeIndex;

            // The ?? keeps the raw question if normalizing returns null.
            questionText.text = TextUtility.NormalizeText(question) ?? question;
            // A correct value of 0 maps to the False button (1), and any other value maps to the
            // True button (0).
            correctAnswer = correct == 0 ? 1 : 0;

            // Plain ASCII questions keep the English labels and never call the service.
            if (!ShouldTranslateTrueFalseLabels(question))
            {
                answerTexts[0].text = "True";
                answerTexts[1].text = "False";
                answerButtons[2].gameObject.SetActive(false);
                answerButtons[3].gameObject.SetActive(false);
                answerButtons[4].gameObject.SetActive(false);
                return;
            }

            JArray requiredArray = new JArray { "text" };

            string responseURL = VXRAPI.baseURL + "/proxy/responses";

            // Structured-output schema: the reply must be an object with a language string and an
            // answers object holding question, true and false strings, and strict mode with
            // additionalProperties false allows no other keys.
            JObject jsonSchema = new JObject
            {
                ["type"] = "json_schema",
                ["name"] = "QuestionTF",
                ["schema"] = new JObject
                {
                    ["type"] = "object",
                    ["properties"] = new JObject
                    {
                        ["language"] = new JObject { ["type"] = "string" },
                        ["answers"] = new JObject
                        {
                            ["type"] = "object",
                            ["properties"] = new JObject
                            {
                                ["question"] = new JObject { ["type"] = "string" },
                                ["true"] = new JObject { ["type"] = "string" },
                                ["false"] = new JObject { ["type"] = "string" }
                            },
                            ["required"] = new JArray { "question", "true", "false" },
                            ["additionalProperties"] = false
                        }
                    },
                    ["required"] = new JArray { "language", "answers" },
                    ["additionalProperties"] = false
                },
                ["strict"] = true
            };


            // Request body for the proxied responses endpoint: the model name, an instruction with
            // the question appended, and the schema under text.format.
            JObject schema = new JObject
            {
                ["model"] = model,
                ["input"] = "You are a helpful assistant that reads the language of the question and translates true or false in the same language. Do not generate a new question, just translate the true/false labels. " + "Question to translate:" + question,
                ["text"] = new JObject { ["format"] = jsonSchema }
            };

            byte[] requestData = Encoding.UTF8.GetBytes(schema.ToString());

            // The token is checked only after the body is built; if that fails, the card shows
            // English labels and hides buttons 2 to 4, as in the ASCII path.
            if (!await EnsureQueryTokenOnceAsync())
            {
                UnityEngine.Debug.LogWarning("[QuestionObject_Lessons] Could not refresh query token; skipping translation request.");
                answerTexts[0].text = "True";
                answerTexts[1].text = "False";
                answerButtons[2].gameObject.SetActive(false);
                answerButtons[3].gameObject.SetActive(false);
                answerButtons[4].gameObject.SetActive(false);
                return;
            }

            try
            {
                // A reply that is not a JSON object makes this cast throw, and the catch below
                // turns that into English labels.
                JObject json = (JObject)(await RestUtility.DispatchRequest(
                    "POST",
                    responseURL,
                    requestData,
                    null,
                    null,
                    false,
                    false,
                    true
                ));

                if (json == null)
                {
                    throw new System.Exception("Translation response was null.");
                }

                // The generated text sits at output[0].content[0].text; each ?. step turns a
                // missing level into null, which the check below rejects.
                string content = json["output"]?[0]?["content"]?[0]?["text"]?.ToString();
                if (string.IsNullOrWhiteSpace(content))
                {
                    throw new System.Exception("Translation response missing expected output.content.text.");
                }

                // The model returns a JSON string (per instructions) which we parse here without logging it.
                JObject payload = JObject.Parse(content);

                // That text is itself JSON shaped by the schema, e.g. answers.true "Verdadero" and
                // answers.false "Falso" for a Spanish question.
                string trueLabel = payload["answers"]?["true"]?.ToString();
                string falseLabel = payload["answers"]?["false"]?.ToString();

                if (string.IsNullOrWhiteSpace(trueLabel) || string.IsNullOrWhiteSpace(falseLabel))
                {
                    throw new System.Exception("Translation response missing answers.true/answers.false.");
                }

                UnityEngine.Debug.Log("T/F Question translated: " + payload["language"]?.ToString());
                answerTexts[0].text = trueLabel;
                answerTexts[1].text = falseLabel;
            }
            catch (System.Exception e)
            {
                // Any failure in the try, including a parse error on the model's text, ends in
                // English labels.
                UnityEngine.Debug.LogWarning("[QuestionObject_Lessons] True/False translation failed; defaulting to English labels. " + e.Message);
                answerTexts[0].text = "True";
                answerTexts[1].text = "False";
            }

            // Runs after both success and failure, so every path through this method leaves only
            // the first two buttons visible.
            answerButtons[2].gameObject.SetActive(false);
            answerButtons[3].gameObject.SetActive(false);
            answerButtons[4].gameObject.SetActive(false);
        }

        // Check if the question contains non-ASCII characters and needs to be translated
        static bool ShouldTranslateTrueFalseLabels(string question)
        {
            if (string.IsNullOrEmpty(question)) return false;
            foreach (char c in question)
            {
                // Any character above 127 is outside ASCII; for example, an accented é (233)
                // causes the labels to be translated.
                if (c > 127) return true;
            }
            return false;
        }
    }
}
