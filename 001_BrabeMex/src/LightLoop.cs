/*
 * Toggle starts or stops a coroutine that lights each bulb in turn with the red material for one
 * second, then sets it back to clear, repeating without end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Autohand;

public class LightLoop : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> bulbs;

    [SerializeField]
    private Material redLED, clearLED;

    public bool running = false;

    public void Toggle() 
    {
        if (running)
        {
            running = false;
            // Stopping by name matches the string-based StartCoroutine call below.
            StopCoroutine("Loop");
            return;
        }

        StartCoroutine("Loop");
    }

    IEnumerator Loop() 
    { 
        // running becomes true only once the coroutine actually starts.
        running = true;
        while (true)
        {
            // With three bulbs, one full pass takes three seconds.
            foreach (GameObject bulb in bulbs)
            {
                bulb.GetComponent<Renderer>().material = redLED;
                yield return new WaitForSeconds(1);
                bulb.GetComponent<Renderer>().material = clearLED;
            }
        }
    }
}
