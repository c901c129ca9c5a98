/*
 * Watches the angle between the main camera's forward direction and the direction to Target. It
 * invokes Saw SawDelay seconds after the angle drops below thresholdAngle degrees, and UnSaw
 * UnsawDelay seconds after it rises above. Seen lets each crossing start just one coroutine, and
 * stopping the opposite coroutine by name cancels a pending event when the gaze turns back before
 * its delay ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class LookAtDoEvent : MonoBehaviour
{
    private Camera _mainCamera;
    public Transform Target;
    public float thresholdAngle = 30f;
    private bool Seen;
    public float SawDelay;
    public UnityEvent Saw;
    public float UnsawDelay;
    public UnityEvent UnSaw;

    private Camera mainCamera
    {
        get
        {
            if (_mainCamera == null)
            {
                // Camera.main is looked up again whenever the cache is null or its camera
                // destroyed.
                _mainCamera = Camera.main;
            }

            return _mainCamera;
        }
    }

    private void Update()
    {
        if (!Target)
        {
            Debug.LogError("NO TARGET");
            return;
        }
        Vector3 dirToVertex = Target.position - mainCamera.transform.position;
        float angle = Vector3.Angle(mainCamera.transform.forward, dirToVertex);
        if (angle < thresholdAngle && !Seen)
        {
            StartCoroutine("SawEventDelay");
            StopCoroutine("UnsawEventDelay");
            Seen = true;
        }
        // An angle exactly equal to thresholdAngle changes neither state.
        if (angle > thresholdAngle && Seen)
        {
            StartCoroutine("UnsawEventDelay");
            StopCoroutine("SawEventDelay");
            Seen = false;
        }
    }


    IEnumerator SawEventDelay()
    {
        yield return new WaitForSeconds(SawDelay);
        Saw.Invoke();
        yield return null;
    }
    IEnumerator UnsawEventDelay()
    {
        yield return new WaitForSeconds(UnsawDelay);
        UnSaw.Invoke();
        yield return null;
    }
}
