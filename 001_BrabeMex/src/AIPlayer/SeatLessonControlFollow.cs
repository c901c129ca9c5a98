/*
 * Moves the lesson manager onto a seat when the player sits and minimizes it when they leave. On
 * entering, the object is parented to the seat at the set offsets, the exit walls are turned on,
 * both teleport sources are turned off and the manager's animator is un-minimized. On exiting, the
 * animator is minimized and the game is paused.
 */
using UnityEngine;

namespace AIPlayer
{
    public class SeatLessonControlFollow : MonoBehaviour
    {

        public VXRLSitTrigger sitTrigger;

        public GameObject lessonManagerObj;

        [SerializeField]
        Vector3 posOffset;

        [SerializeField]
        Quaternion rotOffset;

        [SerializeField]
        GameObject exitingWalls;

        public Animator lessonManangerAnim;

        private void Awake()
        {
            // Replaces any value set in the inspector with the component on this GameObject. If
            // there is none, no seat events are hooked up.
            sitTrigger = GetComponent<VXRLSitTrigger>();

            if (sitTrigger != null)
            {
                sitTrigger.onEnterSeat.AddListener(AssignLessonManagerToSeat);
                sitTrigger.onExitSeat.AddListener(RemoveLessonManagerFromSeat);
            }
        }

        void OnDestroy()
        {
            if (sitTrigger != null)
            {
                sitTrigger.onEnterSeat.RemoveListener(AssignLessonManagerToSeat);
                sitTrigger.onExitSeat.RemoveListener(RemoveLessonManagerFromSeat);
            }
        }
        void AssignLessonManagerToSeat()
        {
            // Prevent the player for leaving the seat.
            PreventPlayerFromLeavingSeat();

            // Reset our lesson manager back to our player by default
            if (lessonManagerObj == null)
            {
                // Falls back to the linked instance only when nothing was assigned. The reference
                // is then kept for later seatings.
                lessonManagerObj = LessonManagerLink.Instance.gameObject;
            }

            // The offsets are applied after parenting, so they are measured relative to the seat
            // and the manager moves with it.
            lessonManagerObj.transform.parent = transform;
            lessonManagerObj.transform.localPosition = posOffset;
            lessonManagerObj.transform.localRotation = rotOffset;

            LessonManagerLink.Instance.lessonManangerAnim.SetBool("isMinimized", false);



        }
       void RemoveLessonManagerFromSeat()
        {
            Debug.LogError("Minimizing lesson manager");
            // Leaving the seat only minimizes and pauses. The manager stays parented to the seat.
            LessonManagerLink.Instance.lessonManangerAnim.SetBool("isMinimized", true);

            LessonManagerLink.Instance.PauseGame();
        }

        void PreventPlayerFromLeavingSeat()
        {
            exitingWalls.SetActive(true);
            LocalPlayerManager.GetInstance.TeleportSource.gameObject.SetActive(false);
            LocalPlayerManager.GetInstance.TeleportSourceWindows.gameObject.SetActive(false);
        }
    }
}
