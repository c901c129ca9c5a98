/*
 * Caches the LayoutGroup and CanvasGroup of its own GameObject in Awake, overwriting any values
 * assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace BrabeMex.MassCasualty
{
    public class DialogPage : MonoBehaviour
    {

        public LayoutGroup layoutGroup;
        public CanvasGroup canvasGroup;

        void Awake()
        {
            layoutGroup = GetComponent<LayoutGroup>();
            canvasGroup = GetComponent<CanvasGroup>();
        }



    }
}
