/*
 * Moves one of six trail-renderer objects from its recorded start position to an activity
 * location, drawing a trail toward it. SelectActivityAndCreateTrail disables the previous trail,
 * cancels pending coroutines, resets the chosen trail to its start, enables its TrailRenderer,
 * plays a sound and sets isMovingActivityTrail. Update then steps that trail toward the target.
 * Within 0.3 units it stops and starts a coroutine that waits seven seconds, disables the trail
 * and puts it back at its start. Start must record the start positions before any selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class BelveTraTrailRenderManager : MonoBehaviour
{
    [SerializeField] private GameObject latent1TrailRenderer;
    [SerializeField] private GameObject latent2TrailRenderer;
    [SerializeField] private GameObject chemical1TrailRenderer;
    [SerializeField] private GameObject chemical2TrailRenderer;
    [SerializeField] private GameObject fuming1TrailRenderer;
    [SerializeField] private GameObject fuming2TrailRenderer;

    [SerializeField] private Transform latent1ActivityLocation;
    [SerializeField] private Transform latent2ActivityLocation;
    [SerializeField] private Transform chemical1ActivityLocation;
    [SerializeField] private Transform chemical2ActivityLocation;
    [SerializeField] private Transform fuming1ActivityLocation;
    [SerializeField] private Transform fuming2ActivityLocation;

    /// <summary>
    /// The six start positions are captured once in Start. The current fields hold the selected
    /// trail's start and target, shared by Update and the coroutine.
    /// </summary>
    private Vector3 currentActivityTrailStartPos, currentActivityLocation, latent1TrailStartPos, latent2TrailStartPos, chemical1TrailStartPos, chemical2TrailStartPos, fuming1TrailStartPos, fuming2TrailStartPos;

    private bool isMovingActivityTrail = false;
    private GameObject currentActivityTrail;

    /// <summary>
    /// Speed in units per second. The per-frame step is this times deltaTime, so 2 at 60 fps moves
    /// about 0.033 units per frame.
    /// </summary>
    [SerializeField] private float trailRenderMoveSpeed;

    [SerializeField] private AudioSource trailSound;

    /// <summary>
    /// Inspector buttons that call SelectActivityAndCreateTrail with indices 0 through 5 in turn.
    /// </summary>
    [Button("TestLatent1")]
    void TestL1()
    {
        SelectActivityAndCreateTrail(0);
    }

    [Button("TestLatent2")]
    void TestL2()
    {
        SelectActivityAndCreateTrail(1);
    }

    [Button("TestLatent3")]
    void TestL3()
    {
        SelectActivityAndCreateTrail(2);
    }

    [Button("TestLatent4")]
    void TestL4()
    {
        SelectActivityAndCreateTrail(3);
    }

    [Button("TestLatent5")]
    void TestL5()
    {
        SelectActivityAndCreateTrail(4);
    }

    [Button("TestLatent6")]
    void TestL6()
    {
        SelectActivityAndCreateTrail(5);
    }

    private void Start()
    {
        // Positions are world-space at Start; a trail object moved before Start runs would record
        // that moved spot as its start.
        latent1TrailStartPos = latent1TrailRenderer.transform.position;
        latent2TrailStartPos = latent2TrailRenderer.transform.position;
        chemical1TrailStartPos = chemical1TrailRenderer.transform.position;
        chemical2TrailStartPos = chemical2TrailRenderer.transform.position;
        fuming1TrailStartPos = fuming1TrailRenderer.transform.position;
        fuming2TrailStartPos = fuming2TrailRenderer.transform.position;
    }

    private void Update()
    {
        if(isMovingActivityTrail)
        {
            // MoveTowards never overshoots the target, so the distance check below is eventually
            // satisfied.
            var maxStepDistance = trailRenderMoveSpeed * Time.deltaTime;

            currentActivityTrail.transform.position = Vector3.MoveTowards(currentActivityTrail.transform.position, currentActivityLocation, maxStepDistance);

            // Motion ends once the trail is within 0.3 units, so it can stop slightly short of the
            // exact location.
            if (Vector3.Distance(currentActivityTrail.transform.position, currentActivityLocation) < 0.3f)
            {
                isMovingActivityTrail = false;
                StartCoroutine(WaitForTrailToEndCoroutine());
            }
        }
    }
  
    /// <summary>
    /// Indices 0 to 5 select latent 1, latent 2, chemical 1, chemical 2, fuming 1 and fuming 2;
    /// other values change nothing. StopAllCoroutines cancels a pending WaitForTrailToEndCoroutine,
    /// so it cannot later hide or move the newly chosen trail.
    /// </summary>
    public void SelectActivityAndCreateTrail(int activityIndex)
    {
        if(activityIndex == 0)
        {
            if(currentActivityTrail)
            {
                currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
                StopAllCoroutines();
            }

            // The target is read once here, so later movement of the location transform is not
            // followed.
            currentActivityLocation = latent1ActivityLocation.position;
            currentActivityTrail = latent1TrailRenderer;
            currentActivityTrailStartPos = latent1TrailStartPos;

            // The trail is placed at its start before its TrailRenderer is enabled, so the jump
            // back leaves no streak.
            currentActivityTrail.transform.position = currentActivityTrailStartPos;
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = true;
            trailSound.Play();
            isMovingActivityTrail = true;
        }
        else if(activityIndex == 1)
        {
            if(currentActivityTrail)
            {
                currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
                StopAllCoroutines();
            }

            currentActivityLocation = latent2ActivityLocation.position;
            currentActivityTrail = latent2TrailRenderer;
            currentActivityTrailStartPos = latent2TrailStartPos;

            currentActivityTrail.transform.position = currentActivityTrailStartPos;
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = true;
            trailSound.Play();
            isMovingActivityTrail = true;
        }
        else if(activityIndex == 2)
        {
            if(currentActivityTrail)
            {
                currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
                StopAllCoroutines();
            }

            currentActivityLocation = chemical1ActivityLocation.position;
            currentActivityTrail = chemical1TrailRenderer;
            currentActivityTrailStartPos = chemical1TrailStartPos;

            currentActivityTrail.transform.position = currentActivityTrailStartPos;
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = true;
            trailSound.Play();
            isMovingActivityTrail = true;
        }
        else if(activityIndex == 3)
        {
            if(currentActivityTrail)
            {
                currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
                StopAllCoroutines();
            }

            currentActivityLocation = chemical2ActivityLocation.position;
            currentActivityTrail = chemical2TrailRenderer;
            currentActivityTrailStartPos = chemical2TrailStartPos;

            currentActivityTrail.transform.position = currentActivityTrailStartPos;
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = true;
            trailSound.Play();
            isMovingActivityTrail = true;
        }
        else if(activityIndex == 4)
        {
            if(currentActivityTrail)
            {
                currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
                StopAllCoroutines();
            }

            currentActivityLocation = fuming1ActivityLocation.position;
            currentActivityTrail = fuming1TrailRenderer;
            currentActivityTrailStartPos = fuming1TrailStartPos;

            currentActivityTrail.transform.position = currentActivityTrailStartPos;
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = true;
            trailSound.Play();
            isMovingActivityTrail = true;
        }
        else if(activityIndex == 5)
        {
            if(currentActivityTrail)
            {
                currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
                StopAllCoroutines();
            }

            currentActivityLocation = fuming2ActivityLocation.position;
            currentActivityTrail = fuming2TrailRenderer;
            currentActivityTrailStartPos = fuming2TrailStartPos;

            currentActivityTrail.transform.position = currentActivityTrailStartPos;
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = true;
            trailSound.Play();
            isMovingActivityTrail = true;
        }
    }

    /// <summary>
    /// Update clears the flag just before starting this coroutine, so the check passes at that
    /// point. After seven seconds the trail is hidden and moved back to its start, unless a new
    /// selection cancels the coroutine first.
    /// </summary>
    IEnumerator WaitForTrailToEndCoroutine()
    {
        if(!isMovingActivityTrail)
        {
            yield return new WaitForSeconds(7f);
            currentActivityTrail.GetComponent<TrailRenderer>().enabled = false;
            currentActivityTrail.transform.position = currentActivityTrailStartPos;
        }
    }
}
