using UnityEngine;

/// <summary>
/// A volume that tints the player's view while their head is inside it (see
/// VXRLHeadColorChangeManager). Changing the colour or fade time at run time bumps
/// <see cref="LiveUpdateRevision"/>, so a head already inside picks the change up.
/// </summary>
public class ColorFadeTrigger : MonoBehaviour
{
    [SerializeField] private Color headsetFadeColor = new Color(0f, 0f, 0f, 0.5f);
    [SerializeField, Min(0f)] private float colorFadeTime = 0.5f;

    public Color HeadsetFadeColor
    {
        get => headsetFadeColor;
        set { headsetFadeColor = value; LiveUpdateRevision++; }
    }

    public float ColorFadeTime
    {
        get => colorFadeTime;
        set { colorFadeTime = value; LiveUpdateRevision++; }
    }

    public uint LiveUpdateRevision { get; private set; }
}
