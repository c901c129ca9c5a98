/*
 * Waits until XR_Detector reports setup complete, then fires one of two UnityEvents depending on
 * whether XR is running. Each event fires at most once per component, so listeners must be
 * attached before setup completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class WaitForXRDetector : MonoBehaviour
{
    public UnityEvent OnXRDetected;
    public UnityEvent OnNoXRDetected;
    private void Start()
    {
        StartCoroutine(WaitForXRDetectorInitialized());
    }

    private IEnumerator WaitForXRDetectorInitialized()
    {
        // WaitUntil checks once per frame; if setup never completes, neither event fires.
        yield return new WaitUntil(() => XR_Detector.IsSetupComplete);

        if (XR_Detector.IsXRRunning)
        {
            OnXRDetected.Invoke();
        }
        else
        {
            OnNoXRDetected.Invoke();
        }

    }
}
