using UnityEngine;

namespace BrabeMex.QuizSystem
{
    /// <summary>
    /// The quiz box's view. A spawned quiz box is built before its quiz is known, so its setup is
    /// deferred until the spawner clears defferInit.
    /// </summary>
    public sealed class QuizUI : MonoBehaviour
    {
        public bool defferInit;
    }
}
