/*
 * Sizes a capsule collider on the agent's object to the bounds of the first SkinnedMeshRenderer
 * found below it, reusing an existing CapsuleCollider or adding one when Initialize runs.
 */
using UnityEngine;

namespace BRATAREL
{
    public class AgentAutoCollider : AgentBehavior
    {
        private CapsuleCollider col;
        private SkinnedMeshRenderer skinnedMesh;
        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);
            if (!agent.transform.TryGetComponent(out col))
            {
                col = agent.transform.gameObject.AddComponent<CapsuleCollider>();
            }
            UpdateCollider();
        }

        /// <summary>
        /// Can be called again after the mesh changes; with no SkinnedMeshRenderer found it leaves
        /// the collider as it is.
        /// </summary>
        public void UpdateCollider()
        {
            skinnedMesh = target.transform.GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMesh != null)
            {
                var bounds = skinnedMesh.bounds;
                col.height = bounds.size.y;
                // Radius is half the wider horizontal extent, e.g. bounds of 0.6 by 1.8 by 0.4
                // give height 1.8 and radius 0.3.
                col.radius = Mathf.Max(bounds.size.x, bounds.size.z) * 0.5f;
                col.center = new Vector3(0, bounds.center.y, 0);
            }
        }
    }
}
