/*
 * Every time this component is enabled, it waits the set number of seconds and then deactivates
 * the chosen object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisableTimer : MonoBehaviour
{
    [Tooltip("Time until object is disabled")]
    [SerializeField]
    private float time;
    [SerializeField]
    private GameObject objectToDisable;

    private void OnEnable()
    {
        StartCoroutine(StartDisableTimer());
    }

    private IEnumerator StartDisableTimer()
    {
        yield return new WaitForSeconds(time);
        objectToDisable.SetActive(false);
    }
}
