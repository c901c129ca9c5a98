using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// Editor-only marker that shows whether an agent is linked to this spot.
    /// </summary>
    public class AgentPlaceholder : MonoBehaviour
    {
        [SerializeField]
        private Agent agent;

        void OnDrawGizmos()
        {
            // Draw a wire sphere at the placeholder position
            Gizmos.color = agent != null ? Color.green : Color.red;
            Gizmos.DrawWireSphere(transform.position, 0.5f);

            // If there's an agent, draw a line to it
            if (agent != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(transform.position, agent.transform.position);
            }
        }

        void OnDrawGizmosSelected()
        {
            if (agent != null)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireCube(transform.position, Vector3.one);
            }
        }
    }
}
