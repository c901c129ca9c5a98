/*
 * Activates every listed object delayTime seconds after StartDelayedActivate is called. All of
 * them are deactivated again whenever this component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedEnable : MonoBehaviour
{
    public List<GameObject> objectsToEnable;
    public float delayTime = 2.5f;

    void OnDisable()
    {
        foreach(var item in objectsToEnable)
            item.SetActive(false);
    }
    public void StartDelayedActivate()
    {
        StartCoroutine(DelayActivate());
    }
    IEnumerator DelayActivate()
    {
        yield return new WaitForSeconds(delayTime);
        foreach (var item in objectsToEnable)
            item.SetActive(true);
    }
}
