/*
 * Slides a UI RectTransform sideways in steps of moveDistance, tracking a page index from 0 to
 * length. moveRight and moveLeft check the bounds and the isMoving flag, then start LerpPosition,
 * which animates localPosition.x over transitionDuration and clears isMoving. While a slide runs,
 * further move calls are ignored. If the object is disabled mid-slide, OnDisable snaps it to the
 * stored end position so it never stays between pages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HorizontalMover : MonoBehaviour
{
    [Tooltip("Percentage of screen")]
    public float moveDistance = 50f; // Distance to move left and right
    /// <summary>
    /// Valid indices run from 0 to length inclusive, giving length + 1 positions. For example,
    /// length 1 allows one step right from 0.
    /// </summary>
    private int current = 0;
    public int length = 1;
    public float transitionDuration = 2f;
    public GameObject leftButton;
    public GameObject rightButton;
    private bool isMoving = false; // Flag to check if the box is currently moving
    private float targetX; // End position of the slide in progress
    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
    }

    private void OnDisable()
    {
        // Unity stops coroutines on disable, so finish an interrupted slide at its end position.
        if (isMoving)
        {
            Vector3 temp = rectTransform.localPosition;
            temp.x = targetX;
            rectTransform.localPosition = temp;
            isMoving = false;
        }
    }

    public void moveRight()
    {
        if (CheckValid(true) && !isMoving)
        {
            isMoving = true;
            StartCoroutine(LerpPosition(true));
            // The index changes as soon as the slide starts, not when it finishes.
            current += 1;
        }

    }

    public void moveLeft()
    {
        if (CheckValid(false) && !isMoving)
        {
            isMoving = true;
            StartCoroutine(LerpPosition(false));
            current -= 1;
        }

    }

    private IEnumerator LerpPosition(bool right)
    {
        float timeElapsed = 0f;
        Vector3 temp = rectTransform.localPosition;
        float start = temp.x;
        float end = 0;
        if (right)
        {
            // Moving right shifts the content left, so x goes from 0 to -50 when moveDistance is
            // 50.
            end = temp.x - moveDistance;
        }
        else
        {
            end = temp.x + moveDistance;
        }
        targetX = end;
        // Inside the loop the lerp fraction stays below 1, and the assignment after the loop lands
        // exactly on end. If transitionDuration is 0 or less, the loop is skipped and the object
        // jumps straight to end.
        while (timeElapsed < transitionDuration)
        {
            temp.x = Mathf.Lerp(start, end, timeElapsed / transitionDuration);
            rectTransform.localPosition = temp;
            timeElapsed += Time.deltaTime;
            yield return null;
        }
        temp.x = end;
        rectTransform.localPosition = temp;
        isMoving = false;
    }

    bool CheckValid(bool isRight)
    {
        if (isRight)
        {
            if ((current + 1) <= length)
            {
                return true;
            }
            else return false;
        }
        else
        {
            if ((current) > 0)
            {
                return true;
            }
            else return false;
        }
    }
}
