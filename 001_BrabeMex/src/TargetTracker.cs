/*
 * Points a tracker transform at a target every frame and shows the distance to it. Only one
 * tracking coroutine runs at a time, because SetTarget stops the previous one first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TargetTracker : MonoBehaviour
{
    [SerializeField] private Transform tracker;
    [SerializeField] private Text distance;
    public Transform target;

    private Coroutine currentTracking;

    public void SetTarget(Transform _target)
    {
        target = _target;

        if(currentTracking != null)
        StopCoroutine(currentTracking);

        currentTracking = StartCoroutine(TrackObject(_target));
    }

    private IEnumerator TrackObject(Transform _target)
    {
        // Tracking ends on its own once the target is deactivated, while the target field keeps
        // the reference.
        while (_target.gameObject.activeInHierarchy)
        { 
            // Uses Vector3.Distance, so x, y and z all count; 3.46 becomes 3.5.
            distance.text = (Mathf.Round(Vector3.Distance(transform.position, _target.transform.position) * 10f) / 10f) + "M";

            tracker.LookAt(_target.position);

            yield return null;
        }

        currentTracking = null;

        yield return null;
    }
}
