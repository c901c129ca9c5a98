/*
 * Sends a stored colour to listeners. The overload with a colour argument stores it before
 * sending.
 */
using UnityEngine;
using UnityEngine.Events;

public class SetColor : MonoBehaviour
{
    public Color color;

    public UnityEvent<Color> setColor;

    public void DoSetColor()
    {
        setColor?.Invoke(color);
    }

    public void DoSetColor(Color _color)
    {
        color = _color;
        setColor?.Invoke(color);
    }
}
