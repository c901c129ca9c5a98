/*
 * Each frame while IsActive is true, fades a TextMeshPro text's alpha back and forth between
 * minAlpha and maxAlpha, leaving its RGB unchanged.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TextAlphaLerp : MonoBehaviour
{
    [SerializeField] private TMP_Text targetText;
    [SerializeField] private float speed = 1.5f;
    [SerializeField] private float minAlpha = 0f;
    [SerializeField] private float maxAlpha = 1f;
    [SerializeField] private bool playOnEnable = true;

    public bool IsActive { get; set; } = true;

    private void Awake()
    {
        if (targetText == null)
            targetText = GetComponent<TMP_Text>();
    }

    private void OnEnable()
    {
        // Re-enabling resets activity to playOnEnable, discarding any earlier SetActive call.
        IsActive = playOnEnable;
    }

    private void Update()
    {
        if (!IsActive || targetText == null)
            return;

        // PingPong runs t from 0 to 1 and back; at speed 1.5 one full cycle takes about 1.33
        // seconds, timed from game start rather than from enable.
        float t = Mathf.PingPong(Time.time * speed, 1f);
        Color c = targetText.color;
        c.a = Mathf.Lerp(minAlpha, maxAlpha, t);
        targetText.color = c;
    }

    public void SetActive(bool active)
    {
        IsActive = active;
    }

    /// <summary>
    /// While IsActive is true, the next Update overwrites this value.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (targetText == null)
            return;

        Color c = targetText.color;
        c.a = alpha;
        targetText.color = c;
    }
}
