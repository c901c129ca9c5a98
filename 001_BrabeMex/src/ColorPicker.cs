using System;
using UnityEngine;

/// <summary>
/// The colour a picker has chosen. Setting a different colour raises onColorChanged with it;
/// setting the same colour again raises nothing.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    [SerializeField] Color _color = Color.white;

    public event Action<Color> onColorChanged;

    public Color color
    {
        get => _color;
        set
        {
            if (_color == value) return;
            _color = value;
            onColorChanged?.Invoke(value);
        }
    }
}
