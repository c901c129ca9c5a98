/*
 * Checks a four-socket bookshelf puzzle in which each socket's handler compares the placed book's
 * name with the book expected for that slot. The handler records the result in a flag and, on a
 * match, disables the socket. After every placement CheckAllPlacePoints tests all four flags. The
 * first time all four are true, it reveals the paper and text, plays the correct particles and
 * advances the hint. A 20-second coroutine then triggers the bookcase animation.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using Unity.Mathematics;
using UnityEngine;
using VXR;


public class BookTracker : MonoBehaviour
{
    [SerializeField] PlacePoint[] bookPlacePoints;
    [SerializeField] Animator animator;
    [SerializeField] GameObject eduText;
    [SerializeField] ParticleSystemManager particles;
    [SerializeField] GameObject paper;
    [SerializeField] HintManager hintManager;

    //flags to track whether each book has been placed in the correct socket
    bool BTDS = false;
    bool OnRevolution = false;
    bool Anatole = false;
    bool TWHF = false;
    bool activated = false;

    //functions for each socket
    public void BTDSPlacePoint()
    {
        // The handler reads the socket's placed object, so it must run only while a book sits in
        // socket 0; the match uses the exact GameObject name.
        if (bookPlacePoints[0].GetPlacedObject().name == "New Frontiers")
        {
            BTDS = true;
            // A correct match disables this socket's PlacePoint component; a wrong book only
            // clears the flag and leaves the socket enabled for another try.
            bookPlacePoints[0].enabled = false;
        }
        else
        {
            BTDS = false;
        }
        CheckAllPlacePoints();
    }
    public void OnRevolutionPlacePoint()
    {
        if (bookPlacePoints[1].GetPlacedObject().name == "Axis of Alliances")
        {
            OnRevolution = true;
            bookPlacePoints[1].enabled = false;
        }
        else
        {
            OnRevolution = false;
        }
        CheckAllPlacePoints();
    }

    public void AnatolePlacePoint()
    {
        if (bookPlacePoints[2].GetPlacedObject().name == "Tense Territories")
        {
            Anatole = true;
            bookPlacePoints[2].enabled = false;
        }
        else
        {
            Anatole = false;
        }
        CheckAllPlacePoints();
    }
    public void TWHFPlacePoint()
    {
        if (bookPlacePoints[3].GetPlacedObject().name == "Orbit Rivalry")
        {
            TWHF = true;
            bookPlacePoints[3].enabled = false;
        }
        else
        {
            TWHF = false;
        }
        CheckAllPlacePoints();
    }

    //check whether all books placed properly
    void CheckAllPlacePoints()
    {
        // activated is set once the reveal runs and the flags are never reset, so later calls with
        // all four correct do nothing.
        if (BTDS && OnRevolution && Anatole && TWHF && !activated)
        {       
            paper.SetActive(true);
            eduText.SetActive(true);
            particles.Correct();
            hintManager.UpdateHint();
            StartCoroutine(PlayAnimationAfterDelay());
            activated = true;
        }
    }

    //give the student a chance to play with the paper before the bookcase opens
    private IEnumerator PlayAnimationAfterDelay()
    {
        // WaitForSeconds counts scaled time, so the 20 seconds stretch or pause with
        // Time.timeScale.
        yield return new WaitForSeconds(20);
        PlayAnimation();
    }
    //animate the bookcase sliding and exposing the secret room
    private void PlayAnimation()
    {
        animator.SetTrigger("openBookcase");
    }
}
