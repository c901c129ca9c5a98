/*
 * One checkbox of a pre-op item. A click on an unanswered check opens the parent's question popup
 * when questionKey is non-empty. Otherwise it marks the check correct at once and fires
 * clickActions. The click sound plays in both branches. UserSubmitAnswer stores the answer and
 * shows the check image, switching to the parent's incorrect sprite and color when the answer is
 * wrong.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.Misc;

namespace ElleNix.PelraTec
{
    public class PreOpItemCheck : MonoBehaviour
    {
        [SerializeField] protected AudioSource audioSource;
        [SerializeField] protected AudioClip clickSound;
        [SerializeField] UnityEvent clickActions;
        [SerializeField] Image checkImage;

        [SerializeField] public string nameKey;
        [SerializeField] public string questionKey;
        [SerializeField] public List<string> answerKeys;
        [SerializeField] int correctAnswer;
        public PreOpItem parent;

        bool isChecked;
        public bool IsChecked => isChecked;

        public bool UserAnswered => _userAnswer != -1;
        public bool UserAnswerCorrect => _userAnswer == correctAnswer;
        /// <summary>
        /// -1 means unanswered. Any submitted index, right or wrong, makes OnClick ignore further
        /// clicks.
        /// </summary>
        int _userAnswer = -1;

        public void UserSubmitAnswer(int a)
        {
            _userAnswer = a;
            if (UserAnswerCorrect) 
            {
                checkImage?.gameObject.SetActive(true);
            }
            else 
            {
                checkImage?.gameObject.SetActive(true);
                checkImage.sprite = parent.incorrect;
                checkImage.color = parent.incorrectColor;
            }
        }

        void Start()
        {
            isChecked = false;
        }

        public void OnClick()
        {
            if(!UserAnswered){
                // An empty questionKey makes this a plain tick box, which is always recorded as
                // the correct answer.
                if(questionKey.Length > 0)
                {
                    parent?.ShowPopUp(this);
                }
                else if(!isChecked){
                    isChecked = true;
                    UserSubmitAnswer(correctAnswer);
                    clickActions?.Invoke();
                }

                if (audioSource && clickSound)
                {
                    audioSource.PlayOneShot(clickSound);
                }
            }
        }
    }
}
