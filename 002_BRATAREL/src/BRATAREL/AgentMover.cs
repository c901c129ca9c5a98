/*
 * Instantly places the agent at a given position and rotation and resets its scale to one; the
 * required AgentNavigator is fetched in Awake.
 */
using UnityEngine;

namespace BRATAREL
{
    [RequireComponent(typeof(AgentNavigator))]
    public class AgentMover : AgentBehavior
    {     
        AgentNavigator navigator;

        public override void Initialize(Agent agent)
        {

        }

        void Awake()
        {
            navigator = GetComponent<AgentNavigator>();
        }
        


        public void SnapTo(Vector3 position, Quaternion rotation)
        {
            target.transform.position = position;
            target.transform.rotation = rotation;
            target.transform.localScale = Vector3.one;
        }
    }
}
