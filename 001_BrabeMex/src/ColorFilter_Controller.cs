using System.Collections;
using UnityEngine;

/// <summary>
/// The two panels in front of the player's eyes: the colour filter (a tint, e.g. under water or in
/// smoke) and the fade panel (black-outs around teleports and seating). Each change fades the
/// panel from the colour it shows now to the given colour, or, when fading out, to the given
/// colour made fully transparent; a panel is shown only while it is not transparent.
/// </summary>
public class ColorFilter_Controller : MonoBehaviour
{
    public static ColorFilter_Controller Instance { get; private set; }

    /// <summary>
    /// The colour the filter shows now (clear when no filter is on).
    /// </summary>
    public static Color CurrentColor => Instance != null ? Instance.filterColor : Color.clear;

    [SerializeField] private Renderer filterPanel;
    [SerializeField] private Renderer fadePanel;

    private Color filterColor = Color.clear;
    private Color fadeColor = Color.clear;
    private Coroutine filterRoutine, fadeRoutine;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
        Apply(filterPanel, filterColor);
        Apply(fadePanel, fadeColor);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Fades the fade panel to <paramref name="color"/> over <paramref name="time"/> seconds, or
    /// out of it (to its transparent form) when <paramref name="fadeIn"/> is false.
    /// </summary>
    public static void FadePanelChange(Color color, float time, bool fadeIn)
    {
        if (Instance == null)
            return;
        Instance.Change(false, Target(color, fadeIn), time);
    }

    /// <summary>
    /// Fades the colour filter the same way as <see cref="FadePanelChange"/>.
    /// </summary>
    public static void ColorFilterChange(Color color, float time, bool fadeIn)
    {
        if (Instance == null)
            return;
        Instance.Change(true, Target(color, fadeIn), time);
    }

    /// <summary>
    /// Sets the filter's opacity at once (0 clear, 1 full), keeping its hue and stopping any fade.
    /// </summary>
    public static void ManualChange(float value)
    {
        if (Instance == null)
            return;
        Color c = Instance.filterColor;
        c.a = Mathf.Clamp01(value);
        Instance.Change(true, c, 0f);
    }

    private static Color Target(Color color, bool fadeIn)
    {
        if (!fadeIn)
            color.a = 0f;
        return color;
    }

    private void Change(bool filter, Color target, float time)
    {
        Coroutine running = filter ? filterRoutine : fadeRoutine;
        if (running != null)
            StopCoroutine(running);

        if (time <= 0f || !isActiveAndEnabled)
        {
            Set(filter, target);
            return;
        }

        Coroutine started = StartCoroutine(Fade(filter, target, time));
        if (filter) filterRoutine = started; else fadeRoutine = started;
    }

    private IEnumerator Fade(bool filter, Color target, float time)
    {
        Color from = filter ? filterColor : fadeColor;
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            Set(filter, Color.Lerp(from, target, t / time));
            yield return null;
        }
        Set(filter, target);
        if (filter) filterRoutine = null; else fadeRoutine = null;
    }

    private void Set(bool filter, Color color)
    {
        if (filter)
        {
            filterColor = color;
            Apply(filterPanel, color);
        }
        else
        {
            fadeColor = color;
            Apply(fadePanel, color);
        }
    }

    private static void Apply(Renderer panel, Color color)
    {
        if (panel == null)
            return;
        panel.material.color = color;
        panel.gameObject.SetActive(color.a > 0f);
    }
}
