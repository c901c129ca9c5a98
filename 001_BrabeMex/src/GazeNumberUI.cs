/*
 * Drives a gaze-reveal widget: while an object is looked at, a radial ring fills over
 * gazeSecondsToReveal, then fades away as the object's number fades in. The caller must set a
 * camera, call Begin with a target, call Tick every frame with the frame time, and call End when
 * gaze breaks. Tick does nothing without both a target and a camera. The object starts disabled in
 * Awake, is enabled by Begin and is disabled again once End's fade-out finishes. _fadeRoutine and
 * _numberRoutine hold the running fades so a new Begin or End can stop them.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GazeNumberUI : MonoBehaviour
{
    [Header("UI Refs")]
    [SerializeField] private Transform uiRoot;
    [SerializeField] private Image radialImage;
    [SerializeField] private CanvasGroup radialGroup;   // controls two-phase alpha
    [SerializeField] private TMP_Text numberText;
    [SerializeField] private CanvasGroup numberGroup;

    [Header("Timing")]
    [SerializeField, Min(0.01f)] private float gazeSecondsToReveal = 1.5f;

    [Header("Two-Phase Radial Alpha")]
    [SerializeField, Range(0f, 1f)] private float radialFadeStartFill = 0.8333f; // ~25/30
    [SerializeField, Min(0.01f)] private float radialFadeInSeconds = 0.1f;

    [Header("Reveal Fade (Number)")]
    [SerializeField, Min(0.01f)] private float numberRevealSeconds = 0.15f;

    [Header("Gaze Break Fade")]
    [SerializeField, Min(0.01f)] private float fadeOutSecondsOnBreak = 0.20f;
    [SerializeField, Min(0.01f)] private float numberFadeOutSeconds = 0.15f;

    [Header("Spherical Placement")]
    [SerializeField, Min(0.01f)] private float sphereMargin = 0.08f;
    [SerializeField, Range(0f, 1f)] private float upBias = 0.25f;
    [SerializeField, Min(0f)] private float extraSurfacePadding = 0.02f;
    [SerializeField, Min(0f)] private float followSmoothing = 0.05f;

    Vector3 _uiVel;
    GazeNumberTarget _target;
    Camera _cam;
    float _gazeTimer;
    bool _completed;

    Coroutine _fadeRoutine;
    Coroutine _numberRoutine;

    void Awake()
    {
        if (uiRoot == null) uiRoot = transform;

        ResetVisualsInstant();
        gameObject.SetActive(false);
    }

    public void SetCamera(Camera cam) => _cam = cam;

    public void Begin(GazeNumberTarget target)
    {
        _target = target;
        _gazeTimer = 0f;
        _completed = false;

        if (_fadeRoutine != null) StopCoroutine(_fadeRoutine);
        if (_numberRoutine != null) StopCoroutine(_numberRoutine);

        gameObject.SetActive(true);
        ResetVisualsInstant();

        if (radialGroup != null)
            _fadeRoutine = StartCoroutine(FadeCanvasGroup(radialGroup, radialGroup.alpha, 1f, radialFadeInSeconds));
    }

    public void End()
    {
        // Ending while already hidden does nothing, so repeated calls do not restart the fade-out.
        if (!gameObject.activeSelf) return;

        _target = null;
        _gazeTimer = 0f;
        _completed = false;

        if (_fadeRoutine != null) StopCoroutine(_fadeRoutine);
        if (_numberRoutine != null) StopCoroutine(_numberRoutine);

        _fadeRoutine = StartCoroutine(FadeOutThenDisable());
    }

    public void Tick(float dt)
    {
        if (_target == null || _cam == null) return;

        // Placement keeps following the target after the reveal; only the timer and ring stop.
        UpdateTransformSphericalUpright();

        if (_completed) return;

        _gazeTimer += dt;
        // E.g. with the default 1.5 s, 0.75 s of gaze gives a half-filled ring.
        float fill01 = Mathf.Clamp01(_gazeTimer / gazeSecondsToReveal);

        SetRadialFill(fill01);

        // alpha-only phase driven by fillAmount > 25/30
        SetRadialAlpha(ComputeRadialAlpha(fill01));

        // Once the timer reaches the reveal time, the ring is hidden and the number text is read
        // from the target once. The number group then fades in over numberRevealSeconds.
        if (_gazeTimer >= gazeSecondsToReveal)
        {
            _completed = true;
            SetRadialFill(1f);
            SetRadialAlpha(0f);

            if (numberText) numberText.text = _target.GetDisplayNumber();

            if (_numberRoutine != null) StopCoroutine(_numberRoutine);
            if (numberGroup != null)
                _numberRoutine = StartCoroutine(FadeCanvasGroup(numberGroup, numberGroup.alpha, 1f, numberRevealSeconds));
        }
    }

    private void UpdateTransformSphericalUpright()
    {
        Vector3 pivot = _target.GetPivotWorld();

        Vector3 toCam = _cam.transform.position - pivot;
        // If the camera sits on the pivot, its forward vector stands in for the direction so
        // Normalize has a usable vector.
        if (toCam.sqrMagnitude < 0.0001f) toCam = _cam.transform.forward;
        toCam.Normalize();

        // With the default upBias this tilts the direction a quarter of the way toward straight
        // up, so the widget sits above the line from the object to the camera.
        Vector3 dirToCam = Vector3.Slerp(toCam, Vector3.up, upBias).normalized;

        float radius = _target.GetRadiusWorld();
        float surfaceDistance = radius + sphereMargin;

        // Distance from the pivot is the target radius plus both paddings, e.g. 0.12 + 0.08 + 0.02
        // = 0.22 with defaults.
        Vector3 desiredPos = pivot + dirToCam * (surfaceDistance + extraSurfacePadding);

        if (followSmoothing > 0f)
            uiRoot.position = Vector3.SmoothDamp(uiRoot.position, desiredPos, ref _uiVel, followSmoothing);
        else
            uiRoot.position = desiredPos;

        Vector3 toCamFlat = _cam.transform.position - uiRoot.position;
        // Flattening to the horizontal plane turns the widget only about Y so it stays upright.
        toCamFlat.y = 0f;

        if (toCamFlat.sqrMagnitude > 0.0001f)
            uiRoot.rotation = Quaternion.LookRotation(toCamFlat.normalized, Vector3.up);
    }

    // Hold for 25 fill, then fade to 0 over (30 - start)/30.
    private float ComputeRadialAlpha(float fill01)
    {
        if (radialGroup == null) return 0f;
        // E.g. with the default start of 0.8333, a fill of 0.9167 gives an alpha of 0.5.
        if (fill01 <= radialFadeStartFill) return 1f;

        float t = Mathf.InverseLerp(radialFadeStartFill, 1f, fill01); // 0 at 25, 1 at 30
        return 1f - t; // hold full, then fade linearly
    }

    private void ResetVisualsInstant()
    {
        if (radialImage) radialImage.fillAmount = 0f;
        if (radialGroup) radialGroup.alpha = 0f;
        if (numberGroup) numberGroup.alpha = 0f;
        if (numberText) numberText.text = "";
    }

    private void SetRadialFill(float fill01)
    {
        if (radialImage == null) return;
        radialImage.fillAmount = Mathf.Clamp01(fill01);
    }

    private void SetRadialAlpha(float a)
    {
        if (radialGroup == null) return;
        radialGroup.alpha = Mathf.Clamp01(a);
    }

    private IEnumerator FadeOutThenDisable()
    {
        float radialStart = radialGroup ? radialGroup.alpha : 0f;
        float numberStart = numberGroup ? numberGroup.alpha : 0f;

        float dur = Mathf.Max(0.001f, fadeOutSecondsOnBreak);
        float numDur = Mathf.Max(0.001f, numberFadeOutSeconds);

        float t = 0f;
        // Runs until the longer of the two durations has passed; each group fades from the alpha
        // it had when End was called.
        while (t < dur || t < numDur)
        {
            t += Time.deltaTime;

            if (radialGroup != null)
                radialGroup.alpha = radialStart * (1f - Mathf.Clamp01(t / dur));

            if (numberGroup != null)
                numberGroup.alpha = numberStart * (1f - Mathf.Clamp01(t / numDur));

            yield return null;
        }

        ResetVisualsInstant();
        gameObject.SetActive(false);
    }

    private IEnumerator FadeCanvasGroup(CanvasGroup group, float from, float to, float seconds)
    {
        if (group == null) yield break;

        float dur = Mathf.Max(0.001f, seconds);
        for (float t = 0f; t < dur; t += Time.deltaTime)
        {
            group.alpha = Mathf.Lerp(from, to, t / dur);
            yield return null;
        }

        // Sets the exact target, since the loop stops before t reaches dur.
        group.alpha = to;
    }
}
