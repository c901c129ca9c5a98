/*
 * A metric that collects the tasks of an assignment that have an Answers field and counts their
 * completions. Once the count reaches the number of questions, it goes through every question. It
 * adds passes to numberCorrect and builds comma-joined strings of the user's and the correct
 * answers, plus each question's explanation or description text. Priming the task resets only the
 * completion count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class QuizMetric : Metric<bool>
{
    public bool UseExplanationText = false;

    int numberOfQuestions;
    int questionIndex;
    List<GameTask> questionsList;
    int numberCorrect;
    float score;

    public override bool Init(GameTask task)
    {
        questionsList = new List<GameTask>();
        // Returns false when base.Init fails, so the setup below runs only when base.Init
        // returns true.
        if (!base.Init(task))
            return false;
        // Subscribes AddToCompleted to the OnComplete event of each question found.
        SetQuestionActions(task.Assignment.tasks);
        task.OnPrime += ResetQuiz;
        return true;
    }

    void SetQuestionActions(List<GameTask> questions)
    {
        foreach (GameTask q in questions)
        {
            if (q.GetField<AnswersField>(Field.Attribute.Answers, out AnswersField answers))
            {
                questionsList.Add(q);
                q.OnComplete += AddToCompleted;
            }
        }
        numberOfQuestions = questionsList.Count;
    }

    void AddToCompleted(GameTask task)
    {
        // Counts completion events, not distinct questions. For example, with 3 questions, any
        // three completions start the tally.
        questionIndex++;
        if (questionIndex >= numberOfQuestions)
        {
            string assignmentName = task.Assignment.name;

            List<Answer> userAnswersList = new List<Answer>();
            List<Answer> answersList = new List<Answer>();

            foreach (GameTask q in questionsList)
            {
                string explanationText;

                // UseExplanationText chooses which dialogue field supplies the text.
                if (UseExplanationText)
                {
                    explanationText = q.GetField<DialogueField>(Field.Attribute.Explanation).value.text;
                }
                else
                {
                    explanationText = q.GetField<DialogueField>(Field.Attribute.Description).value.text;
                }

                var taskCompSettings = q.GetTaskComponent<QuestionSettings>();
                userAnswersList = taskCompSettings.UserAnswers;
                answersList = taskCompSettings.Answers;

                if (taskCompSettings.UserPassed)
                {
                    numberCorrect++;
                }

                // Answer texts are joined with commas and the trailing comma is cut. For example,
                // A and C give "A,C", and no answers give an empty string.
                string userAnswers = "";
                string correctAnswers = "";

                foreach (Answer userAnswer in userAnswersList)
                {
                    userAnswers += userAnswer.text + ",";
                }
                if (userAnswers.Length > 0)
                    userAnswers = userAnswers.Substring(0, userAnswers.Length - 1);

                foreach (Answer answer in answersList)
                {
                    if (answer.isCorrectAnswer)
                    {
                        correctAnswers += answer.text + ",";
                    }
                }
                if (correctAnswers.Length > 0)
                    correctAnswers = correctAnswers.Substring(0, correctAnswers.Length - 1);
            }
        }
    }

    void ResetQuiz(GameTask task)
    {
        questionIndex = 0;
    }

}
