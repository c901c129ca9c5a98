/*
 * One answer row in the question popup. It sets its label from a translation key and tints its
 * Image, looking the Image up on this object when none is assigned and skipping the tint if none
 * exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;

namespace ElleNix.PelraTec
{

    public class PreOpQuestionAnswer : MonoBehaviour
    {
        [SerializeField] PreOpQuestionPopup _question;
        [SerializeField] TextMeshProUGUI _answerText;
        [SerializeField] Image _image;

        public void UpdateAnswerText(string s) 
        {
            _answerText.TranslateImmediate(s);
        }

        public void UpdateColor(Color c)
        {
            if(_image == null)
            {
                _image = GetComponent<Image>();
            }

            if (_image == null) return;

            _image.color = c;
        }

    }
}
