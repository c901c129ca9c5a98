/*
 * Holds the teacher's name, subject and grade, builds a localized class title from them, and times
 * a lecture. BeginRaycasting starts the gaze raycaster and the student auto-raise loop and resets
 * the timer. Update adds unscaled frame time while a lecture runs. EndRaycasting stops both loops
 * but keeps the elapsed time, so the minute count can still be read after the lecture ends. Both
 * serialized references must be assigned before either call.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class PlayerTeacherPropertiesManager : MonoBehaviour
{
    [SerializeField] private AIStudentManager studentManager;
    [SerializeField] private EyeGazeRaycaster eyeGazeRaycaster;

    private string prefix = "Mr.";
    private string surname = "Shaw";
    private SchoolSubject subject = SchoolSubject.Biology;
    private int gradeLevel = 9;
    private bool lectureStarted;
    private float lectureElapsedSeconds;

    public string Prefix { get {return prefix;} set {prefix = value;} }
    public string Surname { get { return surname;} set { surname = value; } }
    public SchoolSubject Subject { get { return subject;} set { subject = value; } }
    /// <summary>
    /// The callback fires after the new value is stored, even when the value is unchanged.
    /// </summary>
    public int GradeLevel { get { return gradeLevel;} set { gradeLevel = value; OnGradeSet?.Invoke(); } }

    public float GetEyeGazePercentTimeInFloat()
    {
        // Returns the raycaster's field directly; no scaling or rounding is applied.
        return eyeGazeRaycaster.percentTimeMakingEyeContact;
    }

    public string GetTeacherName => prefix + " " + surname;
    
    public Action OnGradeSet;

    string worksheetContent;
    public string WorksheetContent { get => worksheetContent; set => worksheetContent = value; }

    public VXRLTranslation ClassDisplayTitle
    {
        // Grades 6 to 12 map to translation keys. Any other grade becomes literal text, so 5 gives
        // "5th grade". Subjects without a key fall back to the enum name. These strings are used
        // where a VXRLTranslation is expected.
        get
        {
            //convert grade to string with proper suffix
            VXRLTranslation gradeStr = gradeLevel switch
            {
                6 => "teaching_grade_6",
                7 => "teaching_grade_7",
                8 => "teaching_grade_8",
                9 => "teaching_grade_9",
                10 => "teaching_grade_10",
                11 => "teaching_grade_11",
                12 => "teaching_grade_12",
                _ => $"{gradeLevel}th grade",
            };
            //convert subject to proper translation keys
            VXRLTranslation subjectStr = subject switch
            {
                SchoolSubject.Chemistry => "subject_chemistry",
                SchoolSubject.Biology => "subject_biology",
                SchoolSubject.History => "subject_history",
                SchoolSubject.Math => "subject_math",
                SchoolSubject.Spanish => "subject_spanish",
                SchoolSubject.English => "subject_english",
                SchoolSubject.Psychology => "subject_psychology",
                SchoolSubject.PoliticalScience => "subject_political_science",
                _ => subject.ToString()
            };
            // The title key takes three parameters in a fixed order: teacher name, grade, subject.
            return new VXRLTranslation("teaching_class_title").WithParameters(GetTeacherName, 
                gradeStr, subjectStr);
        }
    }

    /// <summary>
    /// Whole minutes only, so 119 seconds reads as 1.
    /// </summary>
    public int GetLectureLengthInMinutes => GetElapsedMinutes();

    public void BeginRaycasting()
    {
        eyeGazeRaycaster.ActivateRaycasting();
        studentManager.StartAutoRaiseLoop();
        // Elapsed time starts from zero for each new lecture.
        lectureElapsedSeconds = 0f;
        // The flag is set after the reset, so Update only ever adds to a timer that has been
        // zeroed.
        lectureStarted = true;
    }

    public void EndRaycasting()
    {
        studentManager.StopAutoRaiseLoop();
        eyeGazeRaycaster.DeactivateRaycasting();
        lectureStarted = false;
    }

    private void Update()
    {
        if (!lectureStarted) return;
        // Unscaled time keeps counting when Time.timeScale is changed or is zero.
        lectureElapsedSeconds += Time.unscaledDeltaTime;
    }
    int GetElapsedMinutes()
    {
        // The int cast truncates toward zero and never rounds up.
        return (int)(lectureElapsedSeconds / 60f);
    }
}
