/*
 * When the drone object enters this trigger, a coroutine pushes its rigidbody along windBlock's
 * forward axis with windForce every frame. Leaving the trigger clears windEnabled, which ends the
 * loop at its next check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasicWindSimulation : MonoBehaviour
{
    [Header("Variables")]
    [SerializeField] private float windForce = 1f;

    [SerializeField] private Transform windBlock;
    [SerializeField] private GameObject drone;
    private bool windEnabled = false;

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject == drone)
        {
            // Skips starting a second coroutine while one is running, since both would apply the
            // force every frame.
            if (!windEnabled)
            {
                StartWind();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.gameObject == drone)
        {
            StopWind();
        }
    }

    public void StartWind()
    {
        Debug.Log("Enabling Wind");
        windEnabled = true;
        StartCoroutine(SimulateWind());
    }

    public void StopWind()
    {
        Debug.Log("Disabling Wind");
        windEnabled = false;
    }

    IEnumerator SimulateWind()
    {
        while(windEnabled)
        {
            drone.GetComponent<Collider>().attachedRigidbody.AddForce(windBlock.forward * windForce);
            yield return null;
        }

        yield return null;
    }
}
