/*
 * Groups the checks of one pre-op item. Awake makes this item the parent of every listed check,
 * which gives the checks access to the popup and the incorrect sprite and color, and hides the
 * popup. getPoints counts the checks still unanswered. ShowPopUp opens the popup for one check. An
 * editor menu entry rebuilds the list from child components.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;

namespace ElleNix.PelraTec
{
    public class PreOpItem : MonoBehaviour
    {
        [SerializeField] List<PreOpItemCheck> checkboxes;
        [SerializeField] PreOpQuestionPopup popup;
        [SerializeField] public Color incorrectColor = Color.red;
        [SerializeField] public Sprite incorrect;

        void Awake()
        {
            foreach (var item in checkboxes)
            {
                item.parent = this;
            }
            if (popup)
                popup.gameObject?.SetActive(false);
        }

        /// <summary>
        /// Counts checks not yet answered; a finished item gives 0.
        /// </summary>
        public int getPoints()
        {
            int _pointCount = 0;
            foreach (PreOpItemCheck check in checkboxes)
            {
                if (!check.UserAnswered) _pointCount++;
            }
            return _pointCount;
        }

        public List<PreOpItemCheck> GetItems()
        {
            return checkboxes;
        }

        public void ShowPopUp(PreOpItemCheck check)
        {
            popup.gameObject.SetActive(true);
            popup.ShowPopup(check);
        }

    #region Editor
        [ContextMenu("Auto Fill Checkboxes")]
        void AutoFillCheckboxes()
        {
            // Replaces the list with the active PreOpItemCheck components on this object and its
            // children, since inactive ones are skipped by default.
            checkboxes = new List<PreOpItemCheck>(GetComponentsInChildren<PreOpItemCheck>());
        }
    #endregion
    }
}
