// Stands in for UnityEngine.AI.NavMeshAgent: with a destination set it moves on a straight line toward it each frame at its speed.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool hasPathRaw;

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }

        public Vector3 destination
        {
            get { return hasPathRaw ? target : transform.position; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) { Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
            this.target = target;
            hasPathRaw = true;
            return true;
        }

        public void ResetPath()
        {
            hasPathRaw = false;
            velocity = Vector3.zero;
        }

        void OnEnable() { Application.onBeforeRender += Step; }
        void OnDisable() { Application.onBeforeRender -= Step; velocity = Vector3.zero; }

        // One frame of travel: a straight line toward the destination, turning to face the way it goes.
        void Step()
        {
            if (destroyed || !hasPathRaw || isStopped) { velocity = Vector3.zero; return; }
            Vector3 from = transform.position;
            Vector3 to = Vector3.MoveTowards(from, target, speed * Time.deltaTime);
            transform.position = to;
            velocity = Time.deltaTime > 0f ? (to - from) / Time.deltaTime : Vector3.zero;
            Vector3 flat = new Vector3(to.x - from.x, 0f, to.z - from.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
            if ((to - target).sqrMagnitude < 1e-8f) { hasPathRaw = false; velocity = Vector3.zero; }
        }
    }
}
