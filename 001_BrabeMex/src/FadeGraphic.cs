/*
 * Keeps one scene-wide instance that fades an Image from transparent white to opaque white over a
 * given time, then runs a callback. Awake destroys any later duplicate, caches the Image and sets
 * both colours. The coroutine lerps by elapsed frame time, then sets the final colour exactly
 * before calling back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class FadeGraphic : MonoBehaviour
{
    private static FadeGraphic instance;
    private Image graphic;
    private Color startColor;
    private Color endColor;

    public static FadeGraphic Instance { get { return instance; } }
    void Awake()
    {
        if (instance != null && instance != this) // If there is an instance, and it's not me, delete myself.
        {

            Destroy(this.gameObject);

        }
        else
        {
            instance = this;
        }
        graphic = GetComponent<Image>();
        startColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        endColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    }

    public void FadeScreen(float duration, System.Action callback)
    {
        StartCoroutine(FadeOverTime(startColor, endColor, duration, callback));
    }
    IEnumerator FadeOverTime(Color start, Color end, float duration, System.Action callback)
    {
        for (float t = 0.0f; t < duration; t += Time.deltaTime)
        {
            float normalizedTime = t / duration;
            graphic.color = Color.Lerp(start, end, normalizedTime);
            yield return null;
        }

        graphic.color = end;
        callback();

    }
}
