using Autohand.Demo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformMover : MonoBehaviour
{
    public Vector3 toRange;
    Vector3 startPos;
    public float time = 1f;
    // Start is called before the first frame update
    void Start()
    {
        startPos = transform.position;

        StartCoroutine(Move());
    }

    /// <summary>
    /// Ping-pongs forever between startPos and startPos + toRange, and each leg ends snapped onto
    /// its endpoint.
    /// </summary>
    IEnumerator Move()
    {
        while (true)
        {
            float timePassed = 0;
            while (timePassed < time)
            {
                // Steps by fixedDeltaTime and yields once per physics step, so a leg lasts the
                // configured time whatever the frame rate.
                timePassed += Time.fixedDeltaTime;
                transform.position = Vector3.Lerp(startPos, startPos + toRange, timePassed / time);
                yield return new WaitForFixedUpdate();
            }
            transform.position = startPos + toRange;
            timePassed = 0;
            while (timePassed < time)
            {
                timePassed += Time.fixedDeltaTime;
                transform.position = Vector3.Lerp(startPos + toRange, startPos, timePassed / time);
                yield return new WaitForFixedUpdate();
            }
            transform.position = startPos;
        }
    }
}
