/*
 * Runs a multiple-choice quiz. On enable it starts at question 0 with a score of 0. Each shown
 * question fills the question field and one label per answer button with translated text.
 * AnswerQuestion checks the chosen index, plays feedback audio, writes a lab report line and
 * advances. Once the index passes the last question, it shows a summary: one text for a perfect
 * score and another otherwise. It then logs the result, closes the answer canvas through its
 * animator trigger and raises onComplete.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace ElleNix.PelraTec
{
    public class T7Quiz : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _questionTextField;
        /// <summary>
        /// Serialized so it can be seen in the inspector, but OnEnable always sets it back to 0.
        /// </summary>
        [SerializeField] int _currentQ;

        [SerializeField] List<TextMeshProUGUI> _answerButtons;

        [System.Serializable]
        public struct Answer
        {
            public string key;
            public bool isCorrect;
        }

        [System.Serializable]
        public struct Question
        {
            public string key;
            public List<Answer> answers;
        }

        [SerializeField] List<Question> _questions;

        [SerializeField] Animator _T7AnswerCanvas;

        [Header("Audio")]
        [SerializeField] AudioSource _audioSource;
        [SerializeField] AudioClip _correctAudio;
        [SerializeField] AudioClip _incorrectAudio;

        public UnityEvent onComplete;

        private void OnEnable()
        {
            _currentQ = 0;
            _correctlyAnswered = 0;
            ShowQuestion();
        }

        public void NextQuestion()
        {
            _currentQ++;
            ShowQuestion();
        }

        private void ShowQuestion()
        {
            Debug.Log(string.Format("Showing Question {0}", _currentQ));

            // The same call that would show the next question shows the summary once the index
            // reaches the end of the list.
            if (_currentQ >= _questions.Count)
            {
                Debug.Log("Final Question has been answered.  ToDo: show overview");

                // Only a full score gives the perfect text. For example, 4 of 5 correct shows the
                // standard text and logs "4 of 5".
                if (_correctlyAnswered == _questions.Count)
                {
                    VXRLTranslationHandler.TranslateImmediate(_questionTextField, "cysavo_tractor_t7_quiz_done_perfect");
                    LabReport.Instance.AddWithTimeStamp("Skills Test - All questions answered correctly!");
                }
                else
                {
                    VXRLTranslationHandler.TranslateImmediate(_questionTextField, "cysavo_tractor_t7_quiz_done");
                    LabReport.Instance.AddWithTimeStamp(string.Format("Skills Test - {0} of {1} questions answered correctly", _correctlyAnswered, _questions.Count));
                }

                _T7AnswerCanvas?.SetTrigger("Close");
                onComplete?.Invoke();
                return;
            }

            Question currentQuestion = _questions[_currentQ];

            VXRLTranslationHandler.TranslateImmediate(_questionTextField, currentQuestion.key);

            int i = 0;
            // The labels are filled in list order, so button i shows answer i of the current
            // question.
            foreach(TextMeshProUGUI b in _answerButtons)
            {
                int numAnswers = currentQuestion.answers.Count;

                VXRLTranslationHandler.TranslateImmediate(
                    b,
                    currentQuestion.answers[i].key
                );

                i++;
            }

        }

        private int _correctlyAnswered;
        public void AnswerQuestion(int answerNum)
        {
            // Answers that arrive after the summary has been shown are ignored and do not advance
            // the index again.
            if (_currentQ >= _questions.Count)
            {
                Debug.LogWarning(string.Format("Attempted to Answer Invalid Quetsion {0}", _currentQ));
                return;
            }

            Question currentQuestion = _questions[_currentQ];
            // An out-of-range answer is not scored or logged, but the quiz still moves on to the
            // next question below.
            if (answerNum >= currentQuestion.answers.Count)
            {
                Debug.LogWarning(string.Format("Invalid answer for question {0}.  {1} >= {2}", _currentQ, currentQuestion.answers.Count, answerNum));
            }
            else
            {
                bool correctAnswer = currentQuestion.answers[answerNum].isCorrect;
                PlayAudio(currentQuestion.answers[answerNum].isCorrect ? _correctAudio : _incorrectAudio);
                if (correctAnswer)
                {
                    _correctlyAnswered++;
                }

                // The text reads "correctly" or "incorrectly" depending on the result.
                LabReport.Instance.AddWithTimeStamp("Skills Test - Answered question " + (correctAnswer ? "" : "in") + "correctly");
            }

            NextQuestion();
        }

        private void PlayAudio(AudioClip c)
        {
            if (_audioSource == null) return;
            if (c == null) return;
            _audioSource.PlayOneShot(c);
        }
    }
}
