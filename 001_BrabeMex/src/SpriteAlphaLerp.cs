/*
 * Pulses an Image's alpha between minAlpha and maxAlpha. PingPong bounces t between 0 and 1, so
 * one fade out and back takes 2/speed seconds, about 1.33 s at the default 1.5. When the component
 * is inactive, the alpha stays where it last was.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteAlphaLerp : MonoBehaviour
{
    [SerializeField] private Image targetImage;
    [SerializeField] private float speed = 1.5f;
    [SerializeField] private float minAlpha = 0f;
    [SerializeField] private float maxAlpha = 1f;

    public bool isActive = true;

    private void Update()
    {
        if (!isActive || !targetImage) return;

        float t = Mathf.PingPong(Time.time * speed, 1f);
        Color c = targetImage.color;
        c.a = Mathf.Lerp(minAlpha, maxAlpha, t);
        targetImage.color = c;
    }
}
