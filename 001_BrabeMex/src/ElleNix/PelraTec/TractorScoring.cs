/*
 * Keeps the tractor score as a sum of three penalty counts: pre-operation errors counted at mount,
 * mount and dismount errors, and driving errors. Each change logs a translated entry and pushes
 * the new total to the UI. Mount recounts the pre-op count from scratch based on the PreOpItem
 * checks. Dismount, driving errors and ResetScore change only their own counts.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class TractorScoring : MonoBehaviour
    {
        [SerializeField] List<PreOpItem> preOpItems;
        [SerializeField] TractorScoringUI ui;

        private int preOp;
        private int preOn;
        private int driving;

        private readonly VXRLTranslation paramQuestion = new("common_question");
        private readonly VXRLTranslation paramIncorrect = new("cysavo_tractor_preop_incorrect");
        private readonly VXRLTranslation paramSkipped = new("cysavo_tractor_preop_skipped");

        public void UpdateScore()
        {
            ui.Score = preOp + preOn + driving;
        }

        public void Mount(bool correctMounting = true)
        {
            // The count is rebuilt on every mount, so repeated mounts do not add the same pre-op
            // mistakes twice.
            preOp = 0;
            if (!correctMounting)
            {
                preOp++;
                AddLog(new VXRLTranslation("cysavo_tractor_fail_mount"));
            }
            foreach (PreOpItem p in preOpItems)
            {
                foreach (PreOpItemCheck c in p.GetItems())
                {
                    if (!c.UserAnswerCorrect)
                    {
                        preOp++;
                        // The log line joins the item name, the question label, and "incorrect" or
                        // "skipped" with spaces, depending on whether the user answered.
                        VXRLTranslation stackParam = VXRLTranslation.AsParamStackWithDelimiter(" ", 
                            new VXRLTranslation[] { 
                                new VXRLTranslation(c.nameKey), 
                                paramQuestion, 
                                c.UserAnswered? paramIncorrect : paramSkipped 
                            });
                        AddLog(stackParam);
                    }
                }
            }
            UpdateScore();
        }

        /// <summary>
        /// A wrong dismount adds a point kept apart from preOp, so the next mount does not clear
        /// it, and the score is updated at once.
        /// </summary>
        public void Dismount(bool correctMounting = true)
        {
            if (!correctMounting)
            {
                preOn++;
                AddLog(new VXRLTranslation("cysavo_tractor_fail_dismount"));
                UpdateScore();
            }
        }

        public void AddDrivingError(int points, VXRLTranslation key)
        {
            AddLog(key);
            driving += points;
            UpdateScore();
        }

        public void AddLog(VXRLTranslation key)
        {
            ui.AddLog(key);
        }

        public void ResetScore()
        {
            // Only driving penalties are cleared. Pre-op and dismount penalties stay in the total.
            driving = 0;
            UpdateScore();
        }

        [ContextMenu("Auto Fill Pre-Op Items")]
        private void AutoFillPreOp()
        {
            // Takes every PreOpItem found under this object, this object included.
            preOpItems = new List<PreOpItem>(GetComponentsInChildren<PreOpItem>());
        }
    }
}
