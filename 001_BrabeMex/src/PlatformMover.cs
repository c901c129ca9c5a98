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
                // Steps by fixedDeltaTime but yields once per frame, e.g. at 90 fps with a 0.02
                // step a 1 s leg lasts about 50 frames, about 0.56 s.
                timePassed += Time.fixedDeltaTime;
                transform.position = Vector3.Lerp(startPos, startPos + toRange, timePassed / time);
                yield return new WaitForEndOfFrame();
            }
            transform.position = startPos + toRange;
            timePassed = 0;
            while (timePassed < time)
            {
                timePassed += Time.fixedDeltaTime;
                transform.position = Vector3.Lerp(startPos + toRange, startPos, timePassed / time);
                yield return new WaitForEndOfFrame();
            }
            transform.position = startPos;
        }
    }
}
