/*
 * Totals the session score. Grade copies the ambulance trip count from SimulationInstance. It then
 * switches on each victim's grade sheet, grades it, and adds the sheet's best possible and current
 * scores. All three figures are written to whichever text fields are assigned. Instance is set in
 * Awake, so the last GradeSystem to wake is the one exposed.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.GlobalVariables;
using TMPro;

namespace BrabeMex.MassCasualty
{
    public class GradeSystem : MonoBehaviour
    {
        public static GradeSystem Instance;
        [HideInInspector] public List<VictimGradeSheet> victimGradeSheets = new List<VictimGradeSheet>();
        public TextMeshProUGUI tmpTotalAmbulanceTrips;
        public TextMeshProUGUI tmpBestPossibleScore;
        public TextMeshProUGUI tmpCurrentScore;
        public int totalAmbulanceTrips;
        public int bestPossibleScore;
        public int currentScore;

        private void Awake()
        {
            Instance = this;
        }

        [Button]
        public void Grade()
        {
            // Without a simulation instance, grading is skipped and the previous totals stay as
            // they were.
            if (SimulationInstance.Instance == null)
            {
                return;
            }

            totalAmbulanceTrips = SimulationInstance.totalAmbulanceTrips;
            if (tmpTotalAmbulanceTrips != null)
            {
                tmpTotalAmbulanceTrips.text = "Total Ambulance Trips: " + totalAmbulanceTrips;
            }

            // Reset so repeated Grade calls don't accumulate. For example, two victims scoring 3
            // of 5 and 4 of 5 give current 7 and best 10.
            bestPossibleScore = 0;
            currentScore = 0;
            foreach (Victim victim in SimulationInstance.Instance.victims)
            {
                VictimGradeSheet vGs = victim.GradeSheet;
                // Each sheet object is activated before grading, so grading also makes it visible.
                vGs.gameObject.SetActive(true);
                GradeResult gd = vGs.Grade();
                bestPossibleScore += gd.bestPossibleScore;
                currentScore += gd.currentScore;
            }

            if (tmpBestPossibleScore != null)
            {
                tmpBestPossibleScore.text = "Best Possible Score: " + bestPossibleScore;
            }
            if (tmpCurrentScore != null)
            {
                tmpCurrentScore.text = "Current Score: " + currentScore;
            }
        }
    }
}
