/*
 * Paces frames by hand rather than relying on the engine: vSync is turned off and the engine cap
 * raised, then a coroutine at the end of each frame waits until the next deadline, spaced
 * 1/TargetFrameRate seconds apart.
 */
using System.Collections;
using System.Threading;
using UnityEngine;

public class FPS_Manager : MonoBehaviour {
    [Header("Frame Settings")]
    [SerializeField] int MaxRate = 9999;
    public float TargetFrameRate = 60.0f;
    float currentFrameTime;
    void Awake() {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = MaxRate;
        currentFrameTime = Time.realtimeSinceStartup;
        StartCoroutine("WaitForNextFrame");
    }
    IEnumerator WaitForNextFrame() {
        while (true) {
            yield return new WaitForEndOfFrame();
            currentFrameTime += 1.0f / TargetFrameRate;
            var t = Time.realtimeSinceStartup;
            // It sleeps until 10 ms before the deadline and then busy-waits for the rest. For
            // example, if the deadline is 11.7 ms away, it sleeps for 1.7 ms.
            var sleepTime = currentFrameTime - t - 0.01f;
            if (sleepTime > 0)
                Thread.Sleep((int)(sleepTime * 1000));
            while (t < currentFrameTime) {
                t = Time.realtimeSinceStartup;
            }
        }
    }
}
