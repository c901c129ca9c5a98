/*
 * Adds a press animation to a UI Button. Each click nudges the object along one fixed axis and
 * back with LeanTween, in world or local space. It can then run extra UnityEvent actions and
 * deactivate a chosen object. Start registers the click listener, picks the axis and builds the
 * reusable WaitForSeconds delays, so it has to run before clicks arrive. Each click starts a new
 * coroutine from the object's current position.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NaughtyAttributes;

public class TweenButton : MonoBehaviour
{
    private Button button;

    [Tooltip("The duration (seconds) that it takes for this button to move back and forth.")]
    [SerializeField] private float tweenDuration;

    public enum MoveDirection
    {
        Forward,
        Back,
        Left,
        Right
    }

    [SerializeField] private MoveDirection moveDirection;
    [SerializeField] private bool moveOnLocal = false;
    [SerializeField] private float moveIntensity;

    [SerializeField] private bool disableButtonAfterPress = false;
    [SerializeField, ShowIf("disableButtonAfterPress")]
    private GameObject objectToDisable;
    [SerializeField, ShowIf("disableButtonAfterPress")]
    private bool usesDelayBeforeInvokingActions;
    [SerializeField, ShowIf("usesDelayBeforeInvokingActions")]
    private float beforeActionDelay;
    [SerializeField , ShowIf("disableButtonAfterPress")]
    private UnityEvent extraActionsAfterDisable;

    private float moveMultiplier;
    private Vector3 moveVector;

    private WaitForSeconds tweenDelay;
    private WaitForSeconds actionDelay;

    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(MoveCoroutine);

        if (moveDirection == MoveDirection.Forward)
        {
            moveVector = Vector3.forward;
        }
        else if (moveDirection == MoveDirection.Back)
        {
            moveVector = Vector3.back;
        }
        else if (moveDirection == MoveDirection.Left)
        {
            moveVector = Vector3.left;
        }
        else if (moveDirection == MoveDirection.Right)
        {
            moveVector = Vector3.right;
        }

        tweenDuration /= 3; // the three phases of this: before reach and back
        tweenDelay = new WaitForSeconds(tweenDuration);

        // actionDelay is built only when this flag is set, and it is only awaited under the same
        // flag.
        if (usesDelayBeforeInvokingActions)
            actionDelay = new WaitForSeconds(beforeActionDelay);
    }

    void MoveCoroutine()
    {
        if (moveOnLocal)
        {
            // The start position is captured at click time and the tween returns to it, in local
            // coordinates here and in world coordinates below.
            StartCoroutine(MoveButtonLocally(transform.localPosition));

            return;
        }

        StartCoroutine(MoveButton(transform.position));
    }


    IEnumerator MoveButton(Vector3 startPos)
    {
        // The push distance is the inverse of moveIntensity. An intensity of 4 moves the button
        // 0.25 units along moveVector.
        LeanTween.move(gameObject, startPos + moveVector * (1 / moveIntensity), tweenDuration);
        yield return (tweenDelay);
        LeanTween.move(gameObject, startPos, tweenDuration);

        if (disableButtonAfterPress)
        {
            // This second wait lets the return tween finish before the optional delay, the extra
            // actions and finally the deactivation.
            yield return (tweenDelay);
            if (usesDelayBeforeInvokingActions)
            {
                yield return (actionDelay);
            }
            // Actions run before objectToDisable is switched off, so they still fire even when the
            // deactivated object hosts this coroutine.
            extraActionsAfterDisable?.Invoke();

            if (objectToDisable)
            {
                objectToDisable.SetActive(false);
            }
        }
    }

    IEnumerator MoveButtonLocally(Vector3 startPos)
    {
        LeanTween.moveLocal(gameObject, startPos + moveVector * (1 / moveIntensity), tweenDuration);
        yield return (tweenDelay);
        LeanTween.moveLocal(gameObject, startPos, tweenDuration);

        if (disableButtonAfterPress)
        {
            yield return (tweenDelay);
            if (usesDelayBeforeInvokingActions)
            {
                yield return (actionDelay);
            }
            extraActionsAfterDisable?.Invoke();

            if (objectToDisable)
            {
                objectToDisable.SetActive(false);
            }
        }
    }
}
