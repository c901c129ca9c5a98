/*
 * Shows a floating label while a sphere cast from the main camera, or from a chosen transform,
 * hits an object tagged NameTag. The label is placed at the hit point and shows that object's
 * name. Enabling the component starts a polling coroutine and disabling it stops the coroutine.
 * Two methods shaped like GlobalEventController.EventReceiver can also stop the polling or show
 * and hide the label.
 */
using System.Collections;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class NameTagTracker : MonoBehaviour
{
    [SerializeField] private NameTagUI nameTag;
    [SerializeField] private bool raycastFromMainCamera;
    [SerializeField, HideIf("raycastFromMainCamera")] private Transform raycastFrom;
    
    private WaitForSeconds waitTime;
    private Coroutine runningRoutine;
    private int experimentsUsingThis;

    private Camera cachedCamera;

    private void Start()
    {
        cachedCamera = Camera.main;
        waitTime = new WaitForSeconds(0.01f);
    }

    private void OnEnable()
    {
        StartChecking();
    }
    
    private void OnDisable()
    {
        StopChecking();
    }

    private void RemoveExperiment(params object[] parameters)
    {
        experimentsUsingThis--;
        if (experimentsUsingThis <= 0)
        {
            StopChecking();
            nameTag.GetCanvas.enabled = false;
        }
    }

    private void ToggleNameTag(params object[] value)
    {
        // value[0] must be a bool, or the cast throws.
        nameTag.gameObject.SetActive((bool)value[0]);
    }

    /// <summary>
    /// runningRoutine prevents a second loop from starting, and StopChecking clears it so that a
    /// later enable can start the loop again.
    /// </summary>
    private void StartChecking()
    {
        if(runningRoutine == null)
            runningRoutine = StartCoroutine(CheckForObject());
    }

    private void StopChecking()
    {
        if(runningRoutine != null)
            StopCoroutine(runningRoutine);
        runningRoutine = null;
    }

    private IEnumerator CheckForObject()
    {
        // On first enable this coroutine starts before Start runs. That is why the camera is also
        // fetched here, and why the first yield may see a null waitTime, which waits one frame.
        if (raycastFromMainCamera)
        {
            if (cachedCamera == null)
                cachedCamera = Camera.main;
            raycastFrom = cachedCamera.transform;
        }
        
        while (gameObject.activeInHierarchy)
        {
            Debug.Log("Entering game loop");
            
            if (Physics.SphereCast(raycastFrom.position, 0.05f, raycastFrom.forward, out RaycastHit hitInfo, 30.0f))
            {
                // Only a hit on an untagged object hides the canvas. If the cast hits nothing
                // within 30 units, the canvas keeps its last state.
                if (hitInfo.transform.tag == "NameTag")
                {
                    print(string.Format("ObjectsColliderBoundsCenter: {0}", hitInfo.collider.bounds.center));
                    nameTag.transform.position = hitInfo.point;
                    nameTag.GetDisplayText.text = hitInfo.transform.name;
                    nameTag.GetCanvas.enabled = true;
                }
                else
                {
                    nameTag.GetCanvas.enabled = false;
                }
            }
            
            yield return waitTime;
        }
    }
}
