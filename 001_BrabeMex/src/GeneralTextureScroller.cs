/*
 * Scrolls a texture on one material by advancing a UV offset at scrollSpeed per second, in scaled
 * or unscaled time. Awake caches the property id, the tiling and the start offset, OnEnable writes
 * the offset, and Update accumulates and optionally wraps it each frame. SetOffset, SetSpeed, Play
 * and Pause change that state from outside.
 */
using UnityEngine;

public class GeneralTextureScroller : MonoBehaviour
{
    public enum TimeMode { Scaled, Unscaled }

    [Header("Target")]
    [SerializeField] private Material targetMaterial;

    [Tooltip("URP: _BaseMap | Built-in/legacy: _MainTex | Custom: your texture property name.")]
    [SerializeField] private string textureProperty = "_BaseMap";

    [Header("Scroll")]
    [Tooltip("UV units per second.")]
    [SerializeField] private Vector2 scrollSpeed = new Vector2(0.25f, 0f);

    [Tooltip("Initial offset applied immediately on enable.")]
    [SerializeField] private Vector2 startOffset = Vector2.zero;

    [Tooltip("Keep offset in 0..1 to avoid large values over long sessions.")]
    [SerializeField] private bool wrap01 = true;

    [Header("Timing")]
    [SerializeField] private TimeMode timeMode = TimeMode.Scaled;

    [Header("State")]
    [SerializeField] private bool isPlaying = true;

    private int _propId;
    private Vector2 _baseTiling;
    /// <summary>
    /// Running offset kept here instead of read back from the material, so GetOffset can return it
    /// before it is applied.
    /// </summary>
    private Vector2 _accumulatedOffset;
    private float _lastTime;

    void Awake()
    {
        if (!targetMaterial)
        {
            Debug.LogError($"{name}: No targetMaterial assigned.", this);
            enabled = false;
            return;
        }

        _propId = Shader.PropertyToID(textureProperty);

        _baseTiling = targetMaterial.GetTextureScale(_propId);

        _accumulatedOffset = startOffset;
    }

    void OnEnable()
    {
        // Resetting the clock on enable stops the time spent disabled from arriving as one large
        // step.
        _lastTime = GetTime();
        ApplyOffset(_accumulatedOffset);
    }

    void Update()
    {
        float now = GetTime();
        float dt = now - _lastTime;
        // The clock advances even while paused, so Play resumes from the current offset without a
        // jump.
        _lastTime = now;

        // In scaled mode a time scale of zero leaves dt at zero, which freezes scrolling.
        if (!isPlaying || dt <= 0f)
            return;

        _accumulatedOffset += scrollSpeed * dt;

        if (wrap01)
        {
            // Subtracting the floor keeps each axis in [0, 1): -0.25 becomes -0.25 - (-1) = 0.75,
            // and 2.3 becomes 0.3.
            _accumulatedOffset.x = _accumulatedOffset.x - Mathf.Floor(_accumulatedOffset.x);
            _accumulatedOffset.y = _accumulatedOffset.y - Mathf.Floor(_accumulatedOffset.y);
        }

        ApplyOffset(_accumulatedOffset);
    }

    public void Play() => isPlaying = true;
    public void Pause() => isPlaying = false;

    public void SetSpeed(Vector2 newSpeed)
    {
        scrollSpeed = newSpeed;
    }

    public void SetOffset(Vector2 newOffset, bool applyImmediately = true)
    {
        _accumulatedOffset = newOffset;

        if (wrap01)
        {
            _accumulatedOffset.x = _accumulatedOffset.x - Mathf.Floor(_accumulatedOffset.x);
            _accumulatedOffset.y = _accumulatedOffset.y - Mathf.Floor(_accumulatedOffset.y);
        }

        if (applyImmediately)
            ApplyOffset(_accumulatedOffset);
    }

    public Vector2 GetOffset() => _accumulatedOffset;

    private void ApplyOffset(Vector2 offset)
    {
        // Scale is rewritten with the tiling read in Awake on every call, so tiling changed on the
        // material elsewhere is overwritten.
        targetMaterial.SetTextureScale(_propId, _baseTiling);
        targetMaterial.SetTextureOffset(_propId, offset);
    }

    private float GetTime()
    {
        return timeMode == TimeMode.Unscaled ? Time.unscaledTime : Time.time;
    }
}
