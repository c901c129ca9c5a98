/*
 * Serializable answer data for a question: a list of answers each flagged correct or not, plus an
 * "all of the above" option.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnswersField : Field<Answers>
{
}

[Serializable]
public class Answers
{
    public bool includesAllOfTheAbove;

    public List<Answer> values = new List<Answer>();
}

[Serializable]
public class Answer
{
    public string text;

    public bool isCorrectAnswer;

    public string LocalizationId => localizationId;

    /// <summary>
    /// Hidden in the inspector, starts empty, and is exposed read-only through LocalizationId.
    /// </summary>
    [SerializeField, HideInInspector] private string localizationId = string.Empty;
}
