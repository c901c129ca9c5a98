using UnityEngine;
using OldQuiz.Questions;

namespace OldQuiz {
public class TrueFalseUserResponse : QuizUserResponse
{
    public bool answerRevealed = false;
    public bool? lastResponse;
    public bool? response;
    public TrueFalseStatement statement;
    public void Change(bool b) {
        this.response = b;
    }
    /// <summary>
    /// Requires response to be set, since reading Value of a null response throws. A wrong result
    /// is logged as a false statement claimed true.
    /// </summary>
    public bool? Grade() {
        bool result = (statement.value == response.Value);
        (result ? onGradedCorrect : onGradedWrong).Invoke();
        onGraded?.Invoke();
        if (!result && LabReport.Instance != null)
        {
            LabReport.Instance.AddWithTimeStamp("Statement \"" + statement.statement + "\" is false but player claimed it was true");
        }
        return (statement.value == response.Value);
    }
    /// <summary>
    /// Checks if the response has changed since its last change. 
    /// </summary>
    /// <returns>False if the response changed, true it the response hasn't changed.</returns>
    public bool hasChanged() {
        // lastResponse is null on the first call and after Reset, which counts as a change.
        bool? changed = lastResponse;
        lastResponse = response;
        return (changed == response.Value);
    }
    /// <summary>
    /// Clearing answerRevealed lets the manager grade this response again.
    /// </summary>
    public override void Reset() {
        answerRevealed = false;
        lastResponse = null;
        response = null;
        onResetGrade?.Invoke();
    }
}
}
