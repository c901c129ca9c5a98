/*
 * An asset holding one quiz question: label, query text, correct answer index, explanation, audio
 * clip and mark state. Only MarkState can be written through the properties.
 */
using UnityEngine;

public class Question : ScriptableObject
{
    [SerializeField] private string label;
    [SerializeField] private string query;
    [SerializeField] private int correctAnswer;
    [SerializeField] private string explanation;
    [SerializeField] private MarkStatus markState;
    [SerializeField] private AudioClip audioClip;

    public string Label { get => label; }
    public string Query { get => query; }
    public int CorrectAnswer { get => correctAnswer; }
    public string Explanation { get => explanation; }
    public MarkStatus MarkState { get => markState; set => markState = value; }

    public static MarkStatus GetMarkStatus(bool value)
    {
        if (value)
            return MarkStatus.Correct;
        return MarkStatus.Incorrect;
    }

    public AudioClip AudioClip { get => audioClip; }

    /// <summary>
    /// GetMarkStatus returns only Correct or Incorrect. NotAnswered is the enum's default value of
    /// 0.
    /// </summary>
    public enum MarkStatus
    {
        NotAnswered,
        Correct,
        Incorrect
    }
}
