using UnityEngine;
using ObjectReset;
namespace ObjectReset
{
    /// <summary>
    /// Captures activeInHierarchy, so a child inactive only through its parent is saved as inactive
    /// and later switched off itself.
    /// </summary>
    public class ActiveSavePoint : BaseSavePoint
    {
        public bool active;
        public GameObject targetGameObject;
        public override void Clear() {
            active = false;
        }

        public ActiveSavePoint(GameObject g) {
            active = g.activeInHierarchy;
            targetGameObject = g;
        }
        public override void SetSavePoint() {
            active = targetGameObject.activeInHierarchy;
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
