/*
 * Sets the sibling Image's colour to an entry from an inspector list, by index.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SetImageColor : MonoBehaviour
{
    [SerializeField] List<Color> colors = new();
    Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    public void SetColor(int index)
    {
        // The index must lie within colors, or the list throws ArgumentOutOfRangeException.
        image.color = colors[index];
    }
}
