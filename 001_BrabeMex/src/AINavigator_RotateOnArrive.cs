/*
 * Each time the linked navigator arrives, waits rotateDelay seconds and then turns the navigator
 * to face the same way as the arrival target over about rotateTime seconds. The listener is added
 * in OnEnable and removed in OnDisable.
 */
using CW.Common;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using Autohand;
using System.Collections.Generic;

public class AINavigator_RotateOnArrive : MonoBehaviour
{
    public AINavigator navigator;
    public float rotateTime = 1f;
    public float rotateDelay;

    private void OnEnable()
    {
        navigator.onArrived.AddListener(OnArrived);
    }
    private void OnDisable()
    {
        navigator.onArrived.RemoveListener(OnArrived);
    }

    private void OnArrived(Transform target)
    {
        StartCoroutine(RotateOnArrive(target));
    }

    private IEnumerator RotateOnArrive(Transform target)
    {
        Debug.Log("RotateOnArrive");
        yield return new WaitForSeconds(rotateDelay);
        float time = 0;
        while (time < rotateTime)
        {
            time += Time.deltaTime;
            // Lerps from the current forward, not the starting one, with a growing fraction; with
            // rotateTime 1 and time 0.5, the forward moves halfway from wherever it is now.
            navigator.transform.forward = Vector3.Lerp(navigator.transform.forward, target.forward, time/rotateTime);
            yield return null;
        }

        // When rotateTime is 0 or less the loop never runs, and this line alone sets the facing.
        navigator.transform.forward = target.forward;
    }

}
