/*
 * Quiz menu asset holding one statement's text, its truth value and translation lookup data.
 */
using UnityEngine;
using OldQuiz.Questions;

namespace OldQuiz {

[CreateAssetMenu(menuName = "Quiz/QuestionTypes/TrueFalseStatement")]
public class TrueFalseStatement : ScriptableObject
{
    [TextArea(5,3)]
    public string statement;
    public bool value;
    public int translationIndex;
    public string translationKey;
}
}
