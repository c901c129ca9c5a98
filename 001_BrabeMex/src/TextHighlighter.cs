/*
 * Colors a growing front part of a TextMeshPro text while its narration AudioSource plays, and
 * scrolls a ScrollRect down to match. Start saves the original text and builds the color tag. Each
 * frame, the playback fraction, scaled again by textCurve, sets how many characters fall inside
 * the tag. An eased form of the same fraction sets the scroll position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextHighlighter : MonoBehaviour
{
    public TextMeshProUGUI textObj;
    public Color highlightColor;
    private string colorStart;
    private string colorEnd = "</color>";
    private string ogText;
    public AudioSource audioSource;

    [Tooltip("0 = linear scroll. Higher values = stronger ease-in / ease-out (e.g. 2 is quadratic).")]
    public float scrollEaseIntensity = 2f;

    public ScrollRect scrollView;
    public AnimationCurve textCurve;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        ogText = textObj.text;
        colorStart = "<color=#" + ColorUtility.ToHtmlStringRGB(highlightColor) + ">";
    }

    // Update is called once per frame
    void Update()
    {
        //finding where to highlight based on time
        float percentage = audioSource.time / audioSource.clip.length;
        // With 200 characters, halfway through, and textCurve returning 1 at 0.5, 100 characters
        // are highlighted.
        int length = Mathf.RoundToInt(ogText.Length * percentage * textCurve.Evaluate(percentage));

        scrollView.verticalNormalizedPosition = 1f - EaseInOut(percentage, scrollEaseIntensity);

        // The text is rewritten from the saved original only while audio plays and before the
        // highlight covers all of it.
        if (audioSource.isPlaying && length < ogText.Length)
        {
            textObj.text = colorStart + ogText.Substring(0, length) + colorEnd + ogText.Substring(length);
        }
    }

    private static float EaseInOut(float t, float intensity)
    {
        t = Mathf.Clamp01(t);
        if (intensity <= 0f) return t;
        // With intensity 2, t = 0.25 gives 0.5 × 0.5² = 0.125, and the second half mirrors this
        // around 0.5.
        if (t < 0.5f) return 0.5f * Mathf.Pow(2f * t, intensity);
        return 1f - 0.5f * Mathf.Pow(2f * (1f - t), intensity);
    }
}
