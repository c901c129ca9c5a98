/*
 * A per-question task component that copies the task's answers, tracks which ones the user has
 * ticked and decides whether the question is passed. Init reads the Answers field, creates one
 * selection flag per answer and hooks ResetQuestion to the task's prime event. ResetQuestion
 * clears the selections and, when randomize is on, shuffles the answers. AddToUserAnswers keeps
 * the ordered list of ticked indices and the per-index flags in step. Indices refer to positions
 * in the current, possibly shuffled, list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class QuestionSettings : TaskComponent
{
    [SerializeField] public bool randomize = true;
    [NonSerialized] Answers answersObj;
    [NonSerialized] private List<bool> answerSelection = new List<bool>();
    [NonSerialized] private List<int> userAnswers = new List<int>();
    [NonSerialized] List<Answer> answers = new List<Answer>();
    [NonSerialized] bool isConfirmed = false;
    [NonSerialized] GameTask initializedTask;

    /// <summary>
    /// An out-of-range index reads as unselected instead of throwing.
    /// </summary>
    public bool GetUserSelection(int index)
    {
        return index >= 0 && index < answerSelection.Count && answerSelection[index];
    }

    public string GetAnswerText(int index)
    {
        if (index < 0 || index >= answers.Count)
        {
            return string.Empty;
        }

        return answers[index]?.text ?? string.Empty;
    }

    /// <summary>
    /// Uses the task's translation when the task has data; otherwise it wraps the raw answer text,
    /// or an empty string for a null answer.
    /// </summary>
    public VXRLTranslation GetAnswerTranslation(int index)
    {
        if (index < 0 || index >= answers.Count)
        {
            return null;
        }

        Answer answer = answers[index];
        if (initializedTask?.data != null)
            return initializedTask.GetAnswerTranslation(answer);
        return VXRLTranslation.AsPlainText(answer?.text ?? string.Empty);
    }

    /// <summary>
    /// True once any answer is ticked, and false again when every tick has been removed.
    /// </summary>
    public bool IsAnswered => userAnswers.Count > 0;
    public bool IsConfirmed { get => isConfirmed; set => isConfirmed = value; }

    /// <summary>
    /// Every flag must equal its answer's correctness: all correct answers ticked and no wrong one.
    /// For example, correct [T,F,T] with selection [T,F,F] fails. A null answer counts as not
    /// correct.
    /// </summary>
    public bool UserPassed
    {
        get
        {
            if (answerSelection == null || answers == null || answerSelection.Count != answers.Count)
                return false;

            for (int i = 0; i < answers.Count; i++)
            {
                if (answerSelection[i] != (answers[i]?.isCorrectAnswer ?? false))
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Built in the order the answers were ticked, not in list order.
    /// </summary>
    public List<Answer> UserAnswers
    {
        get
        {
            var selected = new List<Answer>();
            for (int i = 0; i < userAnswers.Count; i++)
            {
                int answerIndex = userAnswers[i];
                if (answerIndex >= 0 && answerIndex < answers.Count)
                    selected.Add(answers[answerIndex]);
            }

            return selected;
        }
    }

    /// <summary>
    /// Returns a copy, so callers cannot reorder the internal list.
    /// </summary>
    public List<Answer> Answers { get => answers?.ToList() ?? new List<Answer>(); }
    public int NumberOfAnswers => answers?.Count ?? 0;
    public int NumberOfCorrectAnswers
    {
        get
        {
            if (answers == null)
                return 0;

            int count = 0;
            foreach (var answer in answers)
            {
                if (answer != null && answer.isCorrectAnswer)
                    count++;
            }

            return count;
        }
    }

    /// <summary>
    /// Returns false on every path, including after the setup below has run.
    /// </summary>
    public override bool Init(GameTask task)
    {
        if (!base.Init(task))
            return false;

        initializedTask = task;
        AnswersField answersField;
        // answersObj is kept from an earlier call, so the field is read only the first time.
        if (answersObj == null &&
            task.GetField(Field.Attribute.Answers, out answersField))
        {
            answersObj = answersField.value;
        }

        answers = answersObj?.values != null ? answersObj.values.ToList() : new List<Answer>();

        answerSelection = new List<bool>(answers.Count);
        for (int i = 0; i < answers.Count; i++)
        {
            answerSelection.Add(false);
        }

        userAnswers = new List<int>();
        task.OnPrime += ResetQuestion;

        return false;
    }

    public void ResetQuestion(GameTask task)
    {
        for (int i = 0; i < answerSelection.Count; i++)
        {
            answerSelection[i] = false;
        }

        userAnswers.Clear();

        // Selections are cleared even when no shuffle follows.
        if (!randomize || answers == null || answers.Count <= 1)
            return;

        // With includesAllOfTheAbove set, the last entry is left out of the shuffle and keeps its
        // place. For example, with 4 answers only indices 0 to 2 move.
        int total = answersObj != null && answersObj.includesAllOfTheAbove
            ? answers.Count - 1
            : answers.Count;

        // A Fisher–Yates shuffle: each position i, going down from the end, swaps with a random
        // index from 0 to i. The int Range excludes its upper bound, hence i + 1.
        for (int i = total - 1; i > 0; i--)
        {
            int randomIndex = UnityEngine.Random.Range(0, i + 1);
            var temp = answers[randomIndex];
            answers[randomIndex] = answers[i];
            answers[i] = temp;
        }
    }

    public void AddToUserAnswers(int index, bool value)
    {
        if (index < 0 || index >= answerSelection.Count)
        {
            return;
        }

        // The Contains checks keep userAnswers free of duplicates when a toggle reports the same
        // state twice.
        if (value && !userAnswers.Contains(index))
        {
            userAnswers.Add(index);
        }
        else if (!value && userAnswers.Contains(index))
        {
            userAnswers.Remove(index);
        }

        answerSelection[index] = value;
    }
}
