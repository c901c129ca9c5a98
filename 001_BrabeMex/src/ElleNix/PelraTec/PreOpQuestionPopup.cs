/*
 * Question dialog for a pre-op check. ShowPopup remembers the check and fills the header and
 * question from its keys. It shows one white answer row per answer key and hides the rest.
 * SaveItemAnswer takes a row index, submits it to the remembered check, tints that row green or
 * red, and hides the popup after 1.25 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;

namespace ElleNix.PelraTec
{
    public class PreOpQuestionPopup : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _headerText;
        [SerializeField] TextMeshProUGUI _questionText;
        [SerializeField] List<PreOpQuestionAnswer> _answers;
        Canvas _canvas;
        Canvas canvas 
        {
            get
            {
                if (_canvas)
                {
                    return _canvas;
                }
                else 
                {
                    _canvas = GetComponent<Canvas>();
                }
                return _canvas;
            }
        }
        PreOpItemCheck _currentItem;

        public void ShowPopup(PreOpItemCheck item) 
        {
            Debug.Log("Showing Popup for " + item.gameObject.name);
            _currentItem = item;
            _headerText.TranslateImmediate(item.nameKey);
            _questionText.TranslateImmediate(item.questionKey);
            // With four rows and two answer keys, rows 0 and 1 are shown and relabeled, and rows 2
            // and 3 are hidden. Any answer keys beyond the row count are never shown.
            for (int i = 0; i < _answers.Count; i++)
            {
                _answers[i].gameObject.SetActive(i < item.answerKeys.Count);
                if(i < item.answerKeys.Count)
                {
                    _answers[i].UpdateAnswerText(item.answerKeys[i]);
                    _answers[i].UpdateColor(Color.white);
                }
            }
        }

        /// <summary>
        /// a is both the stored answer and the row tinted, so row order must match answerKeys
        /// order. ShowPopup must have run first so that _currentItem is set.
        /// </summary>
        public void SaveItemAnswer(int a) 
        {
            //right answer flash green and close
            _currentItem.UserSubmitAnswer(a);
            
            if(_currentItem.UserAnswerCorrect)
            {
                _answers[a].UpdateColor(Color.green);
            }
            else
            {
                _answers[a].UpdateColor(Color.red);
            }

            CloseAfter(1.25f);
        }

        public void CloseAfter(float seconds=1f)
        {
            StartCoroutine(_closeAfter(seconds));
        }

        IEnumerator _closeAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            gameObject.SetActive(false);
        }

    }
}
