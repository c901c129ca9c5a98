/*
 * Mirrors a ColorPicker's color onto a UI Graphic. It copies the color once at Start, then follows
 * onColorChanged until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPreview : MonoBehaviour
{
    public Graphic previewGraphic;
    public ColorPicker colorPicker;

    private void Start()
    {
        previewGraphic.color = colorPicker.color;
        colorPicker.onColorChanged += OnColorChanged;
    }

    public void OnColorChanged(Color c)
    {
        previewGraphic.color = c;
    }

    private void OnDestroy()
    {
        // Unity's null check also covers a picker that was destroyed first.
        if (colorPicker != null)
        {
            colorPicker.onColorChanged -= OnColorChanged;
        }
    }
}
