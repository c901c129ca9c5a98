/*
 * Counts down from startTime while unpaused, reporting the whole seconds left as text and the
 * elapsed fraction every frame, then fires onComplete and starts over if loop is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class CountdownIf : MonoBehaviour
{
    [SerializeField] private float    startTime =  5f;
    /// <summary>
    /// Starts paused, so enabling the component resets the time, but nothing ticks until Resume is
    /// called.
    /// </summary>
    [SerializeField] private bool     isPaused  =  true;
             private float            currentTime;
             /// <summary>
             /// Gives the remaining fraction, while onSetPercentage sends the elapsed one: with
             /// startTime 5 and 4 s left this returns 0.8 and the event sends 0.2.
             /// </summary>
             public  float            GetCurrentPercentage => currentTime / startTime;
             public  UnityEvent       onComplete;
             public  UnityEvent<string>  onSetText;
             public  UnityEvent<float> onSetPercentage;
    [SerializeField] public  bool     loop;
    

    private void OnEnable()
    {
        currentTime = startTime;
        StartCoroutine(CountdownRoutine());
    }
    private void OnDisable()
    { 
        StopAllCoroutines();
    }

    public void Pause()
    {
        isPaused = true;
    }
    public void Resume()
    {
        isPaused = false;
    }
    
    IEnumerator CountdownRoutine()
    {
        while (currentTime > 0)
        {
            yield return new WaitUntil(() => !isPaused);
            currentTime   -= Time.deltaTime;
            // Rounding up makes 4.3 s left show as "5", and the final small negative remainder
            // shows as "0".
            onSetText?.Invoke(((int)Mathf.Ceil(currentTime)).ToString());
            onSetPercentage?.Invoke(1 - currentTime/startTime);
        }

        onComplete?.Invoke();
        currentTime = startTime;
        
        if (loop) 
            StartCoroutine(CountdownRoutine());
    }
}
