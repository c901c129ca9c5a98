/*
 * Staggers the start time of each Animator so that copies of one clip are not played in step.
 */
using UnityEngine;

public class AnimOffset : MonoBehaviour
{
    // Offsets start with 0, then 61.8% of each offset
    static int offsets = 0;

    void Start()
    {
        var anim = GetComponent<Animator>();
        anim.playbackTime = GetNextOffset(anim.GetCurrentAnimatorStateInfo(0).length);

    }
    private static float GetNextOffset(float totalLength)
    {
        // Shared counter: with a 2 s clip, instances get 0, 1.236 and then 0.472 s.
        float value = ((totalLength * offsets) * 0.618f) % totalLength;
        offsets++;

        return value;

    }
}
