/*
 * Runs a quiz over nine pressure points. It keeps a list of indices not yet answered, picks one at
 * random, shows its translated description and waits for CheckPressurePoint. A correct name
 * removes that index and picks the next one, and a wrong name plays the incorrect sound. When the
 * list empties, the lesson moves to step 6 and complete fires once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class StopBleedingQuiz : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI quizText;
    [SerializeField]
    string[] pressurePointAreaText;
    List<int> UnidentifiedPressurePoints;

 
    [SerializeField]
    LessonSystem lessonSystem;

    [SerializeField]
    AudioSource correctAudioSource, InCorrectAudioSource;


    string currentPressurePointName;


    int randomIndex;
    bool completedLesson = false;

    public UnityEvent complete;

    private void Start()
    {
        UnidentifiedPressurePoints= new List<int>();
        // Indices 0 to 8 are added, so pressurePointAreaText needs at least nine entries.
        for(int i = 0; i < 9; i++)
        {
            UnidentifiedPressurePoints.Add(i);
        }
        AssignNewPressurePoint();
    }
    void AssignPressurePointToText(int Index)
    {
        // The display uses the translation key, but the raw array entry is kept for comparison
        // with the names passed to CheckPressurePoint.
        AssignPressurePointDescription(pressurePointAreaText[Index], quizText);
        currentPressurePointName = pressurePointAreaText[Index];

    }

    public void CheckPressurePoint(string name)
    {
        // Once the lesson is complete, every call falls to the else branch and plays the incorrect
        // sound.
        if (completedLesson == false && name == currentPressurePointName)
        {
            // randomIndex is a position in the list, not a pressure point number; it is still
            // valid because the list changes only here and in Start.
            UnidentifiedPressurePoints.RemoveAt(randomIndex);
            correctAudioSource.Play();
            if (UnidentifiedPressurePoints.Count > 0)
            {
                AssignNewPressurePoint();
            }
        }
        else
        {
            InCorrectAudioSource.Play();
        }

        if (completedLesson == false && UnidentifiedPressurePoints.Count == 0)
        {
            completedLesson = true;
            lessonSystem.ChangeLessonStep(6);
            complete?.Invoke();
        }

 
        
    }

    void AssignNewPressurePoint()
    {
        Debug.Log("Assign new");
        // Integer Random.Range excludes the upper bound, so with 3 points left it returns 0, 1 or
        // 2.
        randomIndex = Random.Range(0, UnidentifiedPressurePoints.Count);
        AssignPressurePointToText(UnidentifiedPressurePoints[randomIndex]);
    }

    void AssignPressurePointDescription(string pressurePointName, TextMeshProUGUI text)
    {
        string key = pressurePointName switch
        {
            "Temporal" => "cysavo_healthsci_pressure_point_temporal",
            "Carotid" => "cysavo_healthsci_pressure_point_carotid",
            "Subclavian" => "cysavo_healthsci_pressure_point_subclavian",
            "Brachial" => "cysavo_healthsci_pressure_point_brachial",
            "Ulnar" => "cysavo_healthsci_pressure_point_ulnar",
            "Radial" => "cysavo_healthsci_pressure_point_radial",
            "Femoral" => "cysavo_healthsci_pressure_point_femoral",
            "Popliteal" => "cysavo_healthsci_pressure_point_popliteal",
            "Posterior Tibial" => "cysavo_healthsci_pressure_point_posterior_tibial",
            _ => string.Empty,
        };

        // Names outside the nine cases give an empty key and leave the text unchanged.
        if (!string.IsNullOrEmpty(key))
        {
            VXRLTranslationHandler.Translate(text, key);
        }
    }

}
