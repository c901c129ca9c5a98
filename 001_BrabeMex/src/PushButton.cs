/*
 * Moves the object from StartTransform to EndTransform and back, taking TimeToMoveBetweenPoints
 * for each leg, once per Push. Push only sets isAnimating. Update then calls MoveButton every
 * frame, which runs the forward leg until its time is used up, resets the timer once, and runs the
 * return leg until EndMovement restores the starting state.
 */
using UnityEngine;

public class PushButton : MonoBehaviour {

    public Transform StartTransform;
    public Transform EndTransform;
    public float TimeToMoveBetweenPoints = 1f;
    [HideInInspector]
    public bool isAnimating;

    bool isMovingForward = true;
    float timeElapsed;
    bool isTimerReset = false;

    public virtual void Push() {
        isAnimating = true;
    }

    protected void Update() {
        if (isAnimating) {
            MoveButton();
        }
    }

    protected void MoveButton() {

        if (timeElapsed < TimeToMoveBetweenPoints && isMovingForward) {

            timeElapsed += Time.deltaTime;

            MoveForward();

        } else {

            // isTimerReset makes the timer restart only once, at the turn from forward to
            // backward, not on every frame of the return leg.
            if (!isTimerReset) {
                ResetTimeElapsed();
            }

            timeElapsed += Time.deltaTime;

            MoveBackward();
        }
    }

    protected void MoveForward() {
        // The ratio runs from 0 to 1: with TimeToMoveBetweenPoints at 1 and timeElapsed at 0.5,
        // the interpolation parameter is 0.5.
        transform.position = Vector3.Slerp(StartTransform.position, EndTransform.position, timeElapsed / TimeToMoveBetweenPoints);
    }

    protected void MoveBackward() {
        transform.position = Vector3.Slerp(EndTransform.position, StartTransform.position, timeElapsed / TimeToMoveBetweenPoints);

        if (timeElapsed >= TimeToMoveBetweenPoints) {
            EndMovement();
        }
    }

    protected void ResetTimeElapsed() {
        timeElapsed = 0;
        isTimerReset = true;
        isMovingForward = false;
    }

    /// <summary>
    /// Virtual, so subclasses can add work when a full press cycle finishes; they should call this
    /// to leave the button ready for the next Push.
    /// </summary>
    protected virtual void EndMovement() {
        isAnimating = false;
        timeElapsed = 0;
        isTimerReset = false;
        isMovingForward = true;
    }
}
