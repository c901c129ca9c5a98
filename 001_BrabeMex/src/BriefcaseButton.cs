/*
 * Briefcase button that checks collisions for a rigidbody tagged as a hand, but only while no
 * press is already in progress, and keeps an end point transform for its press coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

public class BriefcaseButton : MonoBehaviour
{
    private bool isPressing = false;

    /// <summary>
    /// Target transform whose position the press coroutine compares against the button's own
    /// position.
    /// </summary>
    [SerializeField] private Transform endPoint;


    private void OnCollisionEnter(Collision collision)
    {
        if (!isPressing) // only play on button press
        {
            if (collision.rigidbody.gameObject.IsTaggedAs("hand"))
            {
            }
        }
    }

    private void PressButton()
    {
    }

    private IEnumerator ButtonPressCoroutine()
    {
        while (transform.position != endPoint.position)
        {

        }

        yield return null;
    }
}
