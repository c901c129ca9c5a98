using TMPro;
using UnityEngine;

/// <summary>
/// Fills the results page and lab report for one finished fire scenario, picking the extinguish or
/// evacuate layout from isExtinguishable.
/// </summary>
public class ActivityTwoCompletePage : MonoBehaviour
{
    private static class FireSafetyLocalization
    {
        public enum Text
        {
            Success,
            Failed,
            ExtinguishCalledExtinguished,
            ExtinguishCalledNotExtinguished,
            ExtinguishNotCalledExtinguished,
            ExtinguishNotCalledNotExtinguished,
            EvacuateCalledOnTime,
            EvacuateCalledLate,
            EvacuateNotCalledOnTime,
            EvacuateNotCalledLate,
            Yes,
            No,
            NotApplicable,
        }

        private const string Prefix = "fire_safety_";
        private const string CommonYesKey = "common_yes";
        private const string CommonNoKey = "common_no";
        private const string CommonNAKey = "common_na";

        public static void Translate(TMP_Text target, Text text)
        {
            // A missing text field is skipped instead of throwing, so layouts may omit some
            // fields.
            if (!target)
                return;

            target.text = VXRLTranslationHandler.Translate(GetKey(text));
        }

        /// <summary>
        /// Yes, No and NotApplicable use shared keys; every other value becomes the prefix plus its
        /// snake-cased name, e.g. ExtinguishCalledExtinguished gives
        /// "fire_safety_extinguish_called_extinguished". Renaming an enum member changes its key.
        /// </summary>
        public static string GetKey(Text text)
        {
            return text switch
            {
                Text.Yes => CommonYesKey,
                Text.No => CommonNoKey,
                Text.NotApplicable => CommonNAKey,
                _ => $"{Prefix}{ToSnakeCase(text.ToString())}"
            };
        }

        private static string ToSnakeCase(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var builder = new System.Text.StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var ch = value[i];
                // No underscore before the first character, so "Success" becomes "success" rather
                // than "_success".
                if (char.IsUpper(ch) && i > 0)
                    builder.Append('_');

                builder.Append(char.ToLowerInvariant(ch));
            }

            return builder.ToString();
        }
    }

    public delegate void FireScenarioCompleteDelegate(FireScenario fireScenario);
    public FireScenarioCompleteDelegate OnCompleteFireScenario;

    [SerializeField] private TextMeshProUGUI leftSideHeaderText;
    [SerializeField] private TextMeshProUGUI leftSideDescriptionText;

    /////  Report Card UI
    [SerializeField] private TextMeshProUGUI callMadeText;
    [SerializeField] private TextMeshProUGUI extinguishedFireText;
    [SerializeField] private TextMeshProUGUI evacuatedText;
    [SerializeField] private TextMeshProUGUI timeTakenToExtinguishText;
    [SerializeField] private TextMeshProUGUI timeTakenToEvacuateText;
    [SerializeField] private TextMeshProUGUI totalSweepScoreText;
    [SerializeField] private TextMeshProUGUI gradeText;

    /// <summary>
    /// Both branches set the grade before the completion delegate fires, so listeners see a filled
    /// page.
    /// </summary>
    public void SetEndUI(FireScenario fireScenario)
    {
        // if the fire was extinguishable, set the UI to reflect the extinguish scenario end
        if (fireScenario.isExtinguishable)
        {
            // set the left side UI to reflect if the call and extinguish were done correctly, or not
            SetLeftSideHeader(fireScenario.CallMade, fireScenario.WasFireExtinguished);

            // set the left side text to reflect their decisions and outcome in the scenario
            SetLeftSideDescriptionExtinguish(fireScenario.CallMade, fireScenario.WasFireExtinguished);

            // set the report card text appropriately for an extinguishable fire scenario
            SetReportCardExtinguish(fireScenario.CallMade, fireScenario.WasFireExtinguished, fireScenario.extinguishTime,
                fireScenario.evacuateTime, fireScenario.ScenarioSweepScore, fireScenario.LastExtinguisherUsed);

            // calculate the player's grade from their performance and display it in the UI
            var grade = CalculateExtinguishGrade(fireScenario.CallMade, fireScenario.extinguishTime, fireScenario.ScenarioSweepScore);
            gradeText.text = GetLetterGrade(grade);
        }
        else // if the fire is not extinguishable, set the UI for evacuate scenario end
        {
            // set the left side UI to reflect if the call and evacuation were done correctly, or not
            SetLeftSideHeader(fireScenario.CallMade, fireScenario.EvacuatedOnTime);

            // set the left side text to reflect their decisions and outcome in the scenario
            SetLeftSideDescriptionEvacuate(fireScenario.CallMade, fireScenario.EvacuatedOnTime);

            // set the report card text appropriately for an non-extinguishable fire scenario
            SetReportCardEvacuate(fireScenario.CallMade, fireScenario.evacuateTime, fireScenario);

            // calculate the player's grade from their performance and display it in the UI
            var grade = CalculateEvacuateGrade(fireScenario.CallMade, fireScenario.EvacuatedOnTime);
            gradeText.text = GetLetterGrade(grade);
        }

        OnCompleteFireScenario?.Invoke(fireScenario);
    }

    private void SetLeftSideHeader(bool called911, bool didCorrectAction)
    {
        // if they performed the correct actions, the top left text should say success, else failed
        FireSafetyLocalization.Translate(
            leftSideHeaderText,
            called911 && didCorrectAction ? FireSafetyLocalization.Text.Success : FireSafetyLocalization.Text.Failed);
    }

    private void SetLeftSideDescriptionExtinguish(bool called911, bool extinguishedFire)
    {
        // first check their call decision, then their extinguish decision
        var key = FireSafetyLocalization.Text.ExtinguishNotCalledNotExtinguished;

        // Order matters: the combined case must be tested before the single-condition cases, and
        // the default covers neither.
        if (called911 && extinguishedFire)
        {
            key = FireSafetyLocalization.Text.ExtinguishCalledExtinguished;
        }
        else if (called911)
        {
            key = FireSafetyLocalization.Text.ExtinguishCalledNotExtinguished;
        }
        else if (extinguishedFire)
        {
            key = FireSafetyLocalization.Text.ExtinguishNotCalledExtinguished;
        }

        FireSafetyLocalization.Translate(leftSideDescriptionText, key);
    }

    private void SetLeftSideDescriptionEvacuate(bool called911, bool evacuatedInTime)
    {
        // first check their call decision, then their evacuate decision
        var key = FireSafetyLocalization.Text.EvacuateNotCalledLate;
        if (called911 && evacuatedInTime)
        {
            key = FireSafetyLocalization.Text.EvacuateCalledOnTime;
        }
        else if (called911)
        {
            key = FireSafetyLocalization.Text.EvacuateCalledLate;
        }
        else if (evacuatedInTime)
        {
            key = FireSafetyLocalization.Text.EvacuateNotCalledOnTime;
        }

        FireSafetyLocalization.Translate(leftSideDescriptionText, key);
    }

    private void SetReportCardExtinguish(bool called911, bool extinguishedFire, float timeTakenToExtinguish, float timeTakenToEvacuate, float sweepScore, ExtinguisherType extinguisherType)
    {
        // set the call yes/no
        SetYesNo(callMadeText, called911);

        // set the extinguishedFire yes/no and set the bottom text with the remaining text that differs
        SetYesNo(extinguishedFireText, extinguishedFire);
        // An extinguished fire reports sweep score and extinguish time; otherwise the trainee is
        // taken to have evacuated and only evacuate time is shown.
        if (extinguishedFire)
        {
            // the didnt evacuate does not apply. show "N/A"
            SetNotApplicable(evacuatedText);

            // the total sweep score only applies if they did extinguish the fire
            totalSweepScoreText.text = string.Format("{0}%", Mathf.Round(sweepScore * 100) / 100);

            // this does not apply if they did extinguish the fire
            SetNotApplicable(timeTakenToEvacuateText);

            // this also only applies if they did extinguish
            timeTakenToExtinguishText.text = (Mathf.Round(timeTakenToExtinguish * 100) / 100).ToString();
        }
        else
        {
            // they did not extinguish, so show "Yes" for didntEvacuate
            FireSafetyLocalization.Translate(evacuatedText, FireSafetyLocalization.Text.Yes);

            // self explanatory
            SetNotApplicable(totalSweepScoreText);

            // the extinguish-only stuff does not apply
            timeTakenToEvacuateText.text = (Mathf.Round(timeTakenToEvacuate * 100) / 100).ToString();
            SetNotApplicable(timeTakenToExtinguishText);
        }

        // lab report

        var labCall = called911 ? "Yes" : "No";
        var labExtinguish = extinguishedFire ? "Yes" : "No";
        var labExtinguishedFireType = extinguisherType.ToString();
        var labEvacuate = extinguishedFire ? "N/A" : "Yes";
        var labTimeTakenToEvacuate = extinguishedFire ? "N/A" : (Mathf.Round(timeTakenToEvacuate * 100) / 100).ToString();
        var labSweepScore = extinguishedFire ? string.Format("{0}%", Mathf.Round(sweepScore * 100) / 100) : "N/A";
        var labTimeTakenToExtinguish = extinguishedFire ? (Mathf.Round(timeTakenToExtinguish * 100) / 100).ToString() : "N/A";

        // The grade here is computed again from the same inputs, so it matches the on-screen grade
        // only while both calls stay identical.
        LabReport.Instance.AddWithTimeStamp(
            $"Student Completed Fire Scenario:\nCall Made: {labCall}\nExtinguished Fire: {labExtinguish}" +
            $"\nType of Fire Extinguisher Used: {labExtinguishedFireType}\nEvacuated: {labEvacuate}" +
            $"\nTime Taken To Evacuate: {labTimeTakenToEvacuate}\nTotal Sweep Score: {labSweepScore}" +
            $"\nTime Taken To Extinguish: {labTimeTakenToExtinguish}\nScenario Grade: {CalculateExtinguishGrade(called911, timeTakenToExtinguish, sweepScore)}");
    }

    private void SetReportCardEvacuate(bool called911, float timeTakenToEvacuate, FireScenario scenario)
    {
        SetYesNo(callMadeText, called911);

        SetNotApplicable(extinguishedFireText);
        FireSafetyLocalization.Translate(evacuatedText, FireSafetyLocalization.Text.Yes);
        SetNotApplicable(totalSweepScoreText);
        SetNotApplicable(timeTakenToExtinguishText);
        timeTakenToEvacuateText.text = (Mathf.Round(timeTakenToEvacuate * 100) / 100).ToString();

        // lab report section

        string labCall = called911 ? "Yes" : "No";
        string labTimeTakenToEvacuate = (Mathf.Round(timeTakenToEvacuate * 100) / 100).ToString();

        LabReport.Instance.AddWithTimeStamp(
            $"Student Completed Fire Scenario:\nCall Made: {labCall}\nExtinguished Fire: N/A\nEvacuated: Yes\nTime Taken To Evacuate: {labTimeTakenToEvacuate}\nTotal Sweep Score: N/A\nTime Taken To Extinguish: N/A\nScenario Grade: {CalculateEvacuateGrade(called911, scenario.EvacuatedOnTime)}");
    }

    private void SetYesNo(TMP_Text target, bool value)
    {
        FireSafetyLocalization.Translate(target, value ? FireSafetyLocalization.Text.Yes : FireSafetyLocalization.Text.No);
    }

    private void SetNotApplicable(TMP_Text target)
    {
        FireSafetyLocalization.Translate(target, FireSafetyLocalization.Text.NotApplicable);
    }

    /// <summary>
    /// Out of 100: 60 for the call, up to 20 for sweep, up to 20 for time. E.g. called, sweep 80,
    /// 50 s gives 60 + 16 + 10 = 86.
    /// </summary>
    private float CalculateExtinguishGrade(bool callMade, float timeTakenToExtinguish, float sweepScore)
    {
        var grade = 0f;
        
        // 60 pts for completing call
        grade += callMade ? 60 : 0;

        // up to 20 points for how thorough the sweep was
        grade += ((sweepScore / 100) * 20);

        // up to 20 pts. loose points if it takes more than 40 seconds
        var timeScoreMax = 20f;
        if (timeTakenToExtinguish > 40)
        { timeScoreMax -= Mathf.Clamp(timeTakenToExtinguish - 40, 0, 20f); } // subtract the "extra" time taken over the cutoff time
        grade += Mathf.Max(0, timeScoreMax);

        return grade;
    }

    /// <summary>
    /// Only four outcomes: 0, 50 or 100, so the letter grade is always F, F or A+.
    /// </summary>
    private float CalculateEvacuateGrade(bool callMade, bool evacuatedOnTime)
    {
        var grade = 0f;

        // 50 pts for completing call
        grade += callMade ? 50 : 0;

        // 50 pts if they evacuated in time
        grade += evacuatedOnTime ? 50 : 0;

        return grade;
    }

    /// <summary>
    /// Thresholds are checked from the top down, so each band is its lower bound up to the next
    /// band.
    /// </summary>
    private string GetLetterGrade(float grade)
    {
        if (grade >= 95) return "A+";
        if (grade >= 90) return "A";
        if (grade >= 85) return "B+";
        if (grade >= 80) return "B";
        if (grade >= 75) return "C+";
        if (grade >= 70) return "C";
        if (grade >= 60) return "D";
        return "F";
    }

    /// <summary>
    /// Leaves the header and description texts as they were.
    /// </summary>
    public void ClearResults()
    {
        callMadeText.text = "";
        extinguishedFireText.text = "";
        evacuatedText.text = "";
        timeTakenToExtinguishText.text = "";
        timeTakenToEvacuateText.text = "";
        totalSweepScoreText.text = "";
        gradeText.text = "";
    }
}
