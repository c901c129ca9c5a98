using UnityEngine;

namespace AIPlayer
{
    /// <summary>
    /// Legacy platform-side initializer replaced by the shared BrabeMex startup flow.
    /// </summary>
    public class AgentInitializer : MonoBehaviour
    {
    }
}
