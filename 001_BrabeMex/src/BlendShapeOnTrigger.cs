/*
 * Drives blend shape 0 of every assigned skinned mesh between weights 0 and 100 over several
 * frames, using a coroutine. BlendShape is the entry point: it records the requested direction and
 * starts a fresh BlendCoro, and isComplete and lastEnter decide which calls get through. BlendCoro
 * changes the weight each frame by deltaTime times speed and sets isComplete once it passes its
 * target. BlendShape(true) runs BlendCoro with blendOut false, so entering raises the weight and
 * leaving lowers it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlendShapeOnTrigger : MonoBehaviour
{
    [SerializeField] private SkinnedMeshRenderer[] skinnedMeshRenderers;
    /// <summary>
    /// Weight units per second; at 360, a full sweep from 0 to 100 takes about 0.28 seconds.
    /// </summary>
    public float speed = 360;  

    private Coroutine coroutine;
    private bool isComplete;
    private bool lastEnter;

    private void Awake()
    {
        // Starts true so the first call to BlendShape is accepted whichever direction it asks for.
        isComplete = true;
    }

    public void BlendShape(bool enter)
    {
        // Repeated calls made during a blend are ignored; a call in the other direction
        // restarts the blend toward its own target.
        if (isComplete || enter != lastEnter)
        {
            lastEnter = enter;
            if (coroutine != null)
                StopCoroutine(coroutine);
            // The previous coroutine is stopped first so that two blends never write the same
            // weight in the same frame.
            coroutine = StartCoroutine(BlendCoro(!enter));
        }
    }

    public IEnumerator BlendCoro(bool blendOut)
    {
        isComplete = false;
        float time;

        if (blendOut)
        {
            time = 100;
            while (time > 0)
            {
                for (int i = 0; i < skinnedMeshRenderers.Length; i++)
                {
                    // The weight is set before time is stepped, so the last weight this loop
                    // writes is the last value still above 0.
                    skinnedMeshRenderers[i].SetBlendShapeWeight(0, time);
                }
                time -= Time.deltaTime * speed;
                yield return null;
            }
        }
        else
        {
            time = 0;

            while (time < 100)
            {
                for (int i = 0; i < skinnedMeshRenderers.Length; i++)
                {
                    skinnedMeshRenderers[i].SetBlendShapeWeight(0, time);
                }
                time += Time.deltaTime * speed;
                yield return null;
            }
        }
        // Only now can a repeated call start a new blend.
        isComplete = true;
        yield return null;
    }
}
