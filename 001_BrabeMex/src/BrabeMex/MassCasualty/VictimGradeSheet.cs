/*
 * Builds a grading sheet for one victim in the UI, plus a matching lab report entry. Start adds
 * the sheet to GradeSystem's list. SetVictimRef must be called before Grade, which reads
 * everything from that victim. Grade clears the report text, creates a fresh GradeResult, then
 * adds one TMP line per check under the layout group. Each scored check goes through GradeSingle,
 * which writes the line, appends it to the report and updates the score; unscored lines come from
 * NewTMP alone. The finished text is time-stamped into LabReport and the score is returned.
 */
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using BrabeMex;
using BrabeMex.MassCasualty;

namespace BrabeMex.MassCasualty
{
    [System.Serializable]
    public class VictimGradeSheet : MonoBehaviour
    {

        /// <summary>
        /// Source of every value Grade reads. It is set through SetVictimRef and used without a
        /// null check, so it must be assigned before Grade runs.
        /// </summary>
        private Victim victimRef;

        [Header("User Results")]

        // Victims found
        public bool victimFound;
        public float timeTakenToTag;
        public float timeTakenToSendToTreatment;
        public float timeUntilSentHome;
        public bool finalPlaceCorrect;

        // Flags for overall triage, as well as ambulance transport
        private bool correctTag;
        private bool correctAmbulance;
        private float maxTimeTakenToTreatBeforeDeduction;

        private bool isMasterClient;

        // Initializations for any one
        // ailment
        public TextMeshProUGUI template;

        // All ailment field initializations
        private TextMeshProUGUI tmpTagVS;
        private TextMeshProUGUI tmpName;
        private TextMeshProUGUI tmpTagResult;
        private TextMeshProUGUI tmpLocationResult;
        private TextMeshProUGUI tmpLocationVS;

        private TextMeshProUGUI tmpTagHeader;
        private TextMeshProUGUI tmpAilmentsHeader;
        private TextMeshProUGUI tmpStable;

        private TextMeshProUGUI tmpDiagnosisHeader;
        private TextMeshProUGUI tmpAmbulance;
        private TextMeshProUGUI tmpAmbulanceAnswer;
        private TextMeshProUGUI timeToExitTMP;

        [SerializeField]
        private LayoutGroup group;

        /// <summary>
        /// Accumulates the lab report text during one Grade call. Only lines appended explicitly or
        /// through GradeSingle end up here, not the lines that appear on screen only.
        /// </summary>
        private string labReportString = "";

        private Gradient gradient = new Gradient();

        private void Awake()
        {
            isMasterClient = PhotonNetwork.IsMasterClient;

            gradient.colorKeys = new GradientColorKey[]
            {
                new GradientColorKey(Color.green, 0f),
                new GradientColorKey(Color.yellow, 0.5f),
                new GradientColorKey(Color.red, 1f),
            };
        }

        private void Start()
        {
            // Registers this sheet with the GradeSystem singleton, which therefore has to exist by
            // the time Start runs.
            GradeSystem.Instance.victimGradeSheets.Add(this);
        }

        public void SetVictimRef(Victim victim)
        {
            victimRef = victim;
        }

        [Button]
        public GradeResult Grade()
        {
            // Both the report text and the score start fresh on each call, so a second Grade does
            // not add to earlier totals. It does add new TMP lines to the layout group.
            labReportString = "";

            result = new GradeResult();

            // Check if victim has been tagged correctly
            correctTag = victimRef.CorrectTag == victimRef.CurrentTag;

            // Check if ailment has been transported correctly
            finalPlaceCorrect = victimRef.CorrectFinalLocation == victimRef.currentLocation;

            // Tag Verification
            tmpTagHeader = NewTMP("<b><u>IDENTIFICATION");
            labReportString += "<b><u>IDENTIFICATION</u></b>\n";

            // First/Last Name verification
            string nameRevealedText = "Name: " + ((victimRef.GetNameRevealed) ? "<color=green>" : "<color=red>") + victimRef.Dialog.firstName + " " + victimRef.Dialog.lastName;
            // The name is green when the victim's name was revealed and red otherwise. The
            // on-screen text leaves the color tag open, while the report line closes it.
            tmpName = NewTMP(nameRevealedText);
            labReportString += nameRevealedText + "</color>\n";

            tmpTagVS = NewTMP($"Correct Tag: {victimRef.CorrectTag}");
            labReportString += $"Correct Tag: {victimRef.CorrectTag}\n";

            // Scored check: the shown text is the given tag whether right or wrong; only its color
            // changes.
            GradeSingle(correctTag, ref tmpTagResult, "Given Tag", $"{victimRef.CurrentTag}", $"{victimRef.CurrentTag}");
            labReportString += "Given Tag: " + $"{victimRef.CurrentTag}\n";

            // TREATMENT VERIFICATION
            tmpAilmentsHeader = NewTMP("<b><u>TREATMENT");
            // Stability Grade
            if (victimRef.Status.canBeStabilizedNow)
            {
                // Stability is scored only when the victim can be stabilized now. The two other
                // branches print a grey note and add nothing to the score.
                GradeSingle(victimRef.Status.IsStable(), ref tmpStable, "Vitals", "Stable after leaving scene", "Left unstable after leaving scene");
            }
            else if (!victimRef.Status.IsStable())
            {
                tmpStable = NewTMP("Vitals:<color=#888888> Could not be stablized at scene");
            }
            else
            {
                tmpStable = NewTMP("Vitals:<color=#888888> Vitals already stable");
            }


            // Each ailment that is treatable now and is not a diagnosis adds one to the best
            // score, and one to the current score if treated. Example: two such ailments with one
            // treated gives 1 of 2 from this loop.
            foreach (KeyValuePair<string, Ailment> item in victimRef.Status.ailmentMap)
            {
                Ailment ailment = item.Value;

                // If condition is a diagnosis, skip treatment grading
                if (ailment.treatableNow && !ailment.isADiagnosis)
                {
                    GradeSingle(ailment.treated, ref ailment.tmpTreatment, ailment.description, "administered", "not administered");
                }

            }

            // AMBULANCE/PRIORITY VERIFICATION

            // Check if victim has been sent to correct priority/ambulance location
            correctAmbulance = victimRef.requiresAmbulance == victimRef.sentOnAmbulance;
            // Correct means sent equals required, so the printed feedback always shows what was
            // actually sent. Required and sent gives Yes in green; required but not sent gives No
            // in red.
            GradeSingle(
                correctAmbulance,
                ref tmpAmbulanceAnswer,
                $"Ambulance: Required?: {(victimRef.requiresAmbulance ? "Yes" : "No")} Sent?",
                victimRef.requiresAmbulance ? "Yes" : "No",
                victimRef.requiresAmbulance ? "No" : "Yes"
                );

            // Correct Ambulance Trip
            // Show the correct ambulance trip# this patient was to be sent on
            if (SimulationInstance.Instance.userVictimPriorityOrder.ContainsKey(victimRef))
            {
                // Trip numbers are shown only for victims the user placed in the priority order.
                // They are neither scored nor added to the report.
                int correctAmbulanceTrip = SimulationInstance.Instance.GetCorrectAmbulanceTripForVictim(victimRef);
                NewTMP($"Correct Ambulance Trip #: {correctAmbulanceTrip}");
                NewTMP($"User Ambulance Trip #: {((victimRef.trip != null) ? victimRef.trip.tripNumber.ToString() : "Not Sent")}");
            }

            // Calculate time to exit the scene
            System.TimeSpan timeToExitScene = System.TimeSpan.FromSeconds(victimRef.ExitSceneTime);
            // ExitSceneTime is read as seconds, so 125 becomes 02m:05s. A negative value prints
            // Did not leave scene instead.
            string formatted = string.Format("{0:D2}m:{1:D2}s",
                    timeToExitScene.Minutes,
                    timeToExitScene.Seconds);
            timeToExitTMP = NewTMP("Time to exit scene: " + ((victimRef.ExitSceneTime < 0) ? $"<color=#888888>Did not leave scene" : formatted));

            LabReport.Instance.AddWithTimeStamp(labReportString);

            // Example: correct tag, stabilizable and stable, one of two treatments given and the
            // wrong ambulance decision give currentScore 3 and bestPossibleScore 5.
            return result;
        }

        private GradeResult result;

        /// <summary>
        /// Each call creates its own TMP, so tmp ends up pointing at the newest line. val is the
        /// weight added to the best score, and added to the current score only when res is true.
        /// </summary>
        private void GradeSingle(bool res, ref TextMeshProUGUI tmp, string label, string correctFeedback = "correct", string incorrectFeedback = "incorrect", int val = 1)
        {
            tmp = NewTMP("");
            tmp.text = label + ": " + ((res) ? "<color=green>" + correctFeedback : "<color=red>" + incorrectFeedback);
            labReportString += label + ": " + ((res) ? "<color=green>" + correctFeedback : "<color=red>" + incorrectFeedback) + "</color>\n";

            // Uses the result field, which exists only after Grade has created it.
            result.GradeSingle(res, val);
        }

        private TextMeshProUGUI NewTMP(string initText = "")
        {
            TextMeshProUGUI item = Instantiate(template);
            // Parents the line under the layout group so the group positions it; local position
            // and rotation are reset after parenting.
            item.transform.parent = group.transform;
            item.transform.localPosition = Vector3.zero;
            item.transform.localRotation = Quaternion.identity;
            item.text = initText;
            return item;
        }
    }

    [System.Serializable]
    public class GradeResult
    {
        public int bestPossibleScore;
        public int currentScore;

        /// <summary>
        /// bestPossibleScore always grows by value while currentScore grows only on success, so
        /// with non-negative values currentScore never exceeds bestPossibleScore.
        /// </summary>
        public void GradeSingle(bool result, int value = 1)
        {
            if (result)
            {
                currentScore += value;
            }
            bestPossibleScore += value;
        }
    }
}
