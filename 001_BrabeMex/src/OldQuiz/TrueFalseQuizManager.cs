/*
 * Grades the true/false boards that currently sit in a trigger area. UpdateGrade starts a
 * coroutine that collects those boards, marks each unrevealed one as claimed true, grades it and
 * reveals it, pausing half a second between boards. The score is the number correct divided by the
 * configured count of true statements. It is written to the lab report when one exists, sent to
 * grade listeners, and fires quiz completion when it reaches the passing threshold. Reset starts a
 * fresh grade and resets every board in allBoards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OldQuiz
{
    public class TrueFalseQuizManager : QuizManager
    {
        [SerializeField] private string quizName;	// displayed on LabReport
        /// <summary>
        /// Denominator of the percentage, so scoring depends on it being set in the inspector.
        /// </summary>
        [SerializeField] private int totalTrueStatements;
        public List<TrueFalseUserResponse> quizSet;
        public TriggerArea triggerArea;
        private int numberOfAttempts = 0;
        private IEnumerator UpdateGradeRoutineInstance;
        public List<TrueFalseUserResponse> allBoards = new List<TrueFalseUserResponse>();


        private Grade grade;
        /* Initialization */
        private void Start()
        {
            grade.totalQuestions = quizSet.Count;
        }
        public override void Begin()
        {
        }
        public override void Reset()
        {
            // Counts for correct and answered start over from the new grade.
            grade = new Grade();
            // Resets the boards in allBoards, not quizSet, so it reaches boards outside the
            // trigger area too.
            foreach (TrueFalseUserResponse b in allBoards)
            {
                b.Reset();
            }
            // Listeners show "N/A" until the next grading.
            onGradeUpdated?.Invoke("N/A");
        }
        public override void UpdateGrade()
        {
            UpdateGradeRoutineInstance = UpdateGradeRoutine();
            StartCoroutine(UpdateGradeRoutineInstance);
        }
        IEnumerator UpdateGradeRoutine()
        {
            // quizSet is rebuilt from the trigger area's members on each call.
            quizSet = triggerArea.GetMembers().Select(question => question.transform.GetComponent<TrueFalseUserResponse>()).ToList();
            foreach (TrueFalseUserResponse response in quizSet) // Grade each response
            {
                if (response.answerRevealed == false) // to avoid counting twice
                {
                    // Every board placed in the area counts as a claim of true, so only boards
                    // whose statement value is true grade as correct.
                    response.response = true;
                    if (response.Grade().Value == true) /* update grading */
                    {
                        grade.numberCorrect += 1;
                    }
                    response.answerRevealed = true;
                    grade.numberAnswered += 1;
                    // wait half a second to make answering questions simultaneously delayed
                    yield return new WaitForSeconds(0.5f);
                }
            }
            // Update Grade
            grade.numberLeft = grade.totalQuestions - grade.numberAnswered;

            // When no new board was answered, no percentage, log entry or event is produced, but
            // currentGrade is still assigned.
            if (grade.numberAnswered > 0)
            {
                // Calculate Percentage
                grade.percentage = ((float)grade.numberCorrect) / ((float)totalTrueStatements);

                // Log to LabReport
                if (LabReport.Instance != null)
                {
                    var report = LabReport.Instance;
                    // The attempt counter only advances here, when a report is actually logged.
                    // For example, 3 correct of 4 true statements gives 0.75, logged as 75%.
                    report.AddWithTimeStamp(string.Format("{0} Attempt #{1} {2}/{3} correct. ({4}%), Minimum Passing Grade: {5}%, Result: {6}",
                                                                quizName, numberOfAttempts += 1, grade.numberCorrect, totalTrueStatements,
                                                                grade.percentage * 100,
                                                                minimumPassingGrade * 100,
                                                                IsPassingGrade() ? "Passed!" : "Failed."));
                }

                // Notify grade listeners
                onGradeUpdated?.Invoke((grade.percentage * 100f).ToString() + "%");

                // If passing Grade
                if (this.grade.percentage >= this.minimumPassingGrade)
                {
                    // Fires on every grading that meets the threshold, not just the first.
                    onQuizComplete?.Invoke();
                }
            }

            currentGrade = grade;
            Debug.Log("Answered: " + currentGrade.numberAnswered +
            "\nCorrect: " + currentGrade.numberCorrect +
            "\nLeft To Be Answered:" + currentGrade.numberLeft +
            "\nResponses: " + currentGrade.totalQuestions +
            "\nPercentage: " + currentGrade.percentage);

        }
        private bool IsPassingGrade()
        {
            return this.grade.percentage >= this.minimumPassingGrade;
        }
    }
}
