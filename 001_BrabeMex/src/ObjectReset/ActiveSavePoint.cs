using UnityEngine;
using ObjectReset;
namespace ObjectReset
{
    /// <summary>
    /// Captures activeSelf, so a child inactive only through its parent keeps its own active state
    /// when reset.
    /// </summary>
    public class ActiveSavePoint : BaseSavePoint
    {
        public bool active;
        public GameObject targetGameObject;
        public override void Clear() {
            active = false;
        }

        public ActiveSavePoint(GameObject g) {
            active = g.activeSelf;
            targetGameObject = g;
        }
        public override void SetSavePoint() {
            active = targetGameObject.activeSelf;
        }

        /// <summary>
        /// A destroyed target compares equal to null in Unity, so the reset is skipped rather than
        /// throwing.
        /// </summary>
        public override void ResetToSavePoint() {
            if (targetGameObject != null) {
                targetGameObject.SetActive(active);
            }
        }
    }
}
