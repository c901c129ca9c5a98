/*
 * Moves the follower by interpolating from where it stood when the target last changed toward the
 * new target, taking about time seconds to arrive.
 */
using UnityEngine;
namespace FollowScript
{
    [System.Serializable]
    public class LerpMovementOperation : MovementOperation
    {
        float t = 0;
        Quaternion fromRot;
        Quaternion toRot;
        Vector3 fromPos;
        Vector3 toPos;
        [Tooltip("time it takes to reach the new pos")]
        public float time = 1f;

        public LerpMovementOperation(GameObject gameObject) : base(gameObject) { }
        public override MovementOperation.Type MovementType => Type.Lerp;

        public override void Update(Transform transformation)
        {
            // A new segment starts whenever the target's position or rotation differs from the
            // last recorded one. t restarts at one frame's deltaTime rather than zero, so the
            // first frame already moves.
            if (toPos != transformation.position || toRot != transformation.rotation)
            {
                t = Time.deltaTime;
                toPos = transformation.position;
                fromPos = transform.position;
                toRot = transformation.rotation;
                fromRot = transform.rotation;
            }
            // Lerp clamps t/time to 1, so after time seconds the follower holds at the target. The
            // 0.0001 floor avoids dividing by zero. Example: time 1 and t 0.5 puts it halfway.
            transform.rotation = Quaternion.Lerp(fromRot, toRot, t / Mathf.Max(time, 0.0001f));
            transform.position = Vector3.Lerp(fromPos, toPos, t / Mathf.Max(time, 0.0001f));
            t += Time.deltaTime;
        }
    }
}
