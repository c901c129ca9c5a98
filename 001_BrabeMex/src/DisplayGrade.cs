/*
 * Shows the quiz score each time the object is enabled. It counts questions whose QuestionSettings
 * report UserPassed, writes the rounded percentage, and logs it to LabReport with a timestamp. It
 * then animates the slider from 0 up to that fraction over fillTime seconds.
 */
using SolreTix;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DisplayGrade : MonoBehaviour
{
    public VelretorQuizManager quiz;
    public TextMeshProUGUI displayText;
    public Slider slider;
    [SerializeField] bool isExam;
    public float fillTime = 2f;

    private void Awake()
    {
        if(slider == null)
        {
            slider = GetComponent<Slider>();
        }
    }
    private void OnEnable()
    {
        float percentage = CalculateGrade();
        string displayString = "Your Score: " + Mathf.Round(percentage * 100).ToString() + "%";
        displayText.text = displayString;

        LabReport.Instance.AddWithTimeStamp("Player submitted discover quiz with a score of " + displayString);

        StartCoroutine(FillSliderOverTime(percentage));
    }
    IEnumerator FillSliderOverTime(float percentage)
    {
        float animationTime = 0f;
        while (animationTime < fillTime)
        {
            // Lerp clamps t, so the frame that passes fillTime sets the slider exactly to
            // percentage before the loop ends.
            animationTime += Time.deltaTime;
            float animationPercent = animationTime / fillTime;
            slider.value = Mathf.Lerp(0f, percentage, animationPercent);
            yield return null;
        }
    }
    float CalculateGrade()
    {
        float totalQuestions = 0;
        float passedQuestions = 0;
       foreach(var q in quiz.Questions)
        {
            if(q.GetTaskComponent<QuestionSettings>().UserPassed)
            {
                passedQuestions++;
            }
            totalQuestions++;
        }
        // Returns a fraction from 0 to 1. For example, 7 passed out of 10 gives 0.7, which
        // displays as 70%.
        return passedQuestions/totalQuestions;
    }
}
