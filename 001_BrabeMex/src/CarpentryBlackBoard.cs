/*
 * Links a trigger area to this object's own true/false response. An addition reported by the area
 * marks the response answered and a removal marks it unanswered, and both pass the new state to
 * Change.
 */
using OldQuiz;
using UnityEngine;

public class CarpentryBlackBoard : MonoBehaviour
{
    [SerializeField] QuizManager quizManager;

    [SerializeField] TriggerArea area;

    public void Start()
    {
        // Without a RaycastMagnet on this object no listeners are added; the listeners ignore
        // their argument and always pass this magnet.
        if (TryGetComponent<RaycastMagnet>(out var magnet))
        {
            this.area.onAdded.AddListener((area) =>
            {
                AddToBoard(magnet);
            });
            this.area.onRemoved.AddListener((area) =>
            {
                RemoveFromBoard(magnet);
            });
        }
    }

    public void RemoveFromBoard(RaycastMagnet changedMagnet)
    {
        UpdateBoard(changedMagnet, false);
    }

    public void AddToBoard(RaycastMagnet changedMagnet)
    {
       UpdateBoard(changedMagnet, true);
    }

    public void UpdateBoard(RaycastMagnet changedMagnet, bool wasAdded)
    {
        if(!changedMagnet.TryGetComponent(out TrueFalseUserResponse userResponse))
        {
            Debug.LogError("Magnet has no True False Response Component!");
            return;
        }

        userResponse.isAnswered = wasAdded;
        userResponse.Change(wasAdded);
    }
}
