/*
 * Tints a UI image from green toward red as its own y scale moves away from 1; for example, a
 * scale of 0.7 goes 30% of the way to red.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleColorLerp : MonoBehaviour
{
    private Image image;
    private Color color;

    void Start()
    {
        image = GetComponent<Image>();
        color = image.color;
    }

    private void FixedUpdate()
    {
        float scale = Mathf.Abs(transform.localScale.y - 1f);

        image.color = Color.Lerp(Color.green, Color.red, scale);
    }
}
