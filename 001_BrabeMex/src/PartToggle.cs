/*
 * Colors a UI button image by state, primed at start, then selected or viewed, and on click asks
 * the diagram to skip to this button's index.
 */
using UnityEngine;

public class PartToggle : MonoBehaviour
{
    public int index;
    public Color primedColor = Color.grey;
    public Color viewedColor = Color.white;
    public Color selectedColor = Color.blue;

    public ForkliftDiagram diagram;

    bool viewed = false;

    UnityEngine.UI.Image image;

    private void Awake()
    {
        // Needs an Image on the same object; the primed color is applied before any click.
        image = GetComponent<UnityEngine.UI.Image>();
        image.color = primedColor;
    }

    public void OnClick()
    {
        viewed = false;
        diagram.SkipToIndex(index);
    }

    public void Select()
    {
        image.color = selectedColor;
    }

    public void ChangedFrom()
    {
        image.color = viewedColor;
    }
}
