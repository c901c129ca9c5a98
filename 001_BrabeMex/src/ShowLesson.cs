/*
 * Animates this object between a start pose and an end pose over four seconds. ShowCircuit moves
 * and scales it toward endPosition and endScale, then raises onShow. HideCircuit raises onHide
 * first, then returns it to startPosition and startScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ShowLesson : MonoBehaviour
{

    [SerializeField] private Vector3 startPosition;
    [SerializeField] private Vector3 endPosition;   

    [SerializeField] private Vector3 startScale;
    [SerializeField] private Vector3 endScale;


    public UnityEvent onShow;
    public UnityEvent onHide;

    bool coroutining = false;


    public void ShowCircuit()
    {
        StartCoroutine(Show());

    }

    public void HideCircuit()
    {
         StartCoroutine(Hide());
        
    }

    IEnumerator Show()
    {
        float elapsedTime = 0f;
        float waitTime = 4f;

        while(elapsedTime < waitTime)
        {
            // Each frame lerps from the current position with t = elapsed/4, so at 2 seconds it
            // covers half the remaining gap; the motion eases out before the final snap.
            transform.localPosition = Vector3.Lerp(transform.localPosition, endPosition, (elapsedTime/waitTime));
            transform.localScale = Vector3.Lerp(transform.localScale, endScale, (elapsedTime/waitTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The final assignment lands the pose exactly, since the loop can stop short of the
        // target.
        transform.localPosition = endPosition;
        transform.localScale = endScale;
        onShow.Invoke();
        yield return null;
    }

    IEnumerator Hide()
    {
        onHide.Invoke();
        float elapsedTime = 0f;
        float waitTime = 4f;

        while(elapsedTime < waitTime)
        {
            transform.position = Vector3.Lerp(transform.position, startPosition, (elapsedTime/waitTime));
            transform.localScale = Vector3.Lerp(transform.localScale, startScale, (elapsedTime/waitTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        transform.position = startPosition;
        transform.localScale = startScale;
        yield return null;
    }
}
