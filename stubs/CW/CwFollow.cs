// Stands in for CW.Common.CwFollow: moves (and optionally turns) its object toward a target transform each frame, damped.
using UnityEngine;

namespace CW.Common
{
    public class CwFollow : MonoBehaviour
    {
        public enum FollowType { TargetTransform }
        public enum UpdateType { Update, LateUpdate }

        public FollowType Follow { get; set; } = FollowType.TargetTransform;
        public Transform Target { get; set; }
        // How fast it closes the gap: a negative value snaps to the target.
        public float Damping { get; set; } = -1f;
        public bool Rotate { get; set; } = true;
        public UpdateType FollowIn { get; set; } = UpdateType.Update;

        void Update() { if (FollowIn == UpdateType.Update) Step(); }
        void LateUpdate() { if (FollowIn == UpdateType.LateUpdate) Step(); }

        void Step()
        {
            if (Target == null) return;
            float t = Damping < 0f ? 1f : 1f - Mathf.Exp(-Damping * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, Target.position, t);
            if (Rotate) transform.rotation = Quaternion.Slerp(transform.rotation, Target.rotation, t);
        }
    }
}
