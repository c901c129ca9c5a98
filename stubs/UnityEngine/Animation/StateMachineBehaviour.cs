// Stands in for UnityEngine.StateMachineBehaviour: a script put on an Animator state; no state machine runs here.
namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
    }
}
