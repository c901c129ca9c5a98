/*
 * Holds a color that SendColor broadcasts; when PullFromImage is set, Update keeps this color
 * equal to the Image on the same object, which Start looks up once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PullColorFromSource : MonoBehaviour
{
    public Color PulledColor;
    public bool PullFromImage;
    private Image UIImage;

    public UnityEvent<Color> ColorChangedEvent;

    public void SendColor()
    {
        ColorChangedEvent.Invoke(PulledColor);
    }

    private void Start()
    {
        if (PullFromImage)
            UIImage = GetComponent<Image>();
    }

    private void Update()
    {
        if (PullFromImage && PulledColor != UIImage.color)
            PulledColor = UIImage.color;
    }
}
