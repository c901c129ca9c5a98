/*
 * Builds the UI image that stands for one tracked object on a minimap, holding its GameObject,
 * RectTransform and Image, and destroys that GameObject when asked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TrackedObjectIcon
{
    public GameObject gameObject;
    public RectTransform rectTransform;
    public Image image;

    public TrackedObject trackedObject;

    public TrackedObjectIcon(TrackedObject trackedObject)
    {
        this.trackedObject = trackedObject;

        // Created unparented; Minimap parents it under its map content.
        gameObject = new GameObject("MyGO", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));

        rectTransform = gameObject.transform as RectTransform;
        image = gameObject.GetComponent<Image>();
        image.sprite = trackedObject.IconSprite;
    }

    public void SelfDestruct()
    {
        // Unity's Destroy takes effect at the end of the frame, not immediately.
        UnityEngine.Object.Destroy(gameObject);
    }
}
