/*
 * Makes this object track a target's position, rotation and/or scale in the loop chosen by
 * updateMode. RefreshCachedSettings turns inspector fields into cached flags, and Tick re-checks
 * them each tick while allowRuntimeSettingChanges is on. The Follow methods then only read those
 * flags. Position and rotation offsets are applied in the target's frame, while the scale offset
 * is added. Masked axes keep this object's own value, and a positive followSpeed turns the snap
 * into exponential smoothing.
 */
using System;
using UnityEngine;

public sealed class VXRLTransformFollower : MonoBehaviour
{
    /// <summary>
    /// Values combine as bits, so Position | Scale is 5. None (0) disables all following.
    /// </summary>
    [Flags]
    public enum FollowType
    {
        None = 0,
        Position = 1 << 0,
        Rotation = 1 << 1,
        Scale = 1 << 2
    }

    public enum UpdateMode
    {
        Update,
        FixedUpdate,
        LateUpdate,
        BeforeRender
    }

    [Header("Target")]
    [SerializeField] private Transform target;

    [Header("Update Mode")]
    [SerializeField] private UpdateMode updateMode = UpdateMode.FixedUpdate;

    [Header("Follow Settings")]
    [SerializeField] private FollowType followType = FollowType.Position | FollowType.Rotation;

    [Header("Offsets")]
    [SerializeField] private Vector3 positionOffset;
    /// <summary>
    /// Degrees, converted to a quaternion once in RefreshCachedSettings.
    /// </summary>
    [SerializeField] private Vector3 rotationOffsetEuler;
    /// <summary>
    /// Added to the target's localScale, not multiplied.
    /// </summary>
    [SerializeField] private Vector3 scaleOffset;

    [Header("Smoothing")]
    [Tooltip("0 = instant follow. Higher = smoother.")]
    [SerializeField, Min(0f)] private float followSpeed = 0f;

    [Tooltip("Are these settings meant to change in realtime? If not, skip the refresh phase.")]
    [SerializeField] private bool allowRuntimeSettingChanges = true;

    [Header("Axis Masks")]
    [SerializeField] private Vector3 positionMask = Vector3.one;
    [SerializeField] private Vector3 rotationMask = Vector3.one;
    [SerializeField] private Vector3 scaleMask = Vector3.one;

    private Transform _self;

    private bool _usePosition;
    private bool _useRotation;
    private bool _useScale;
    private bool _usesAnyFollowType;

    private bool _smooth;

    private bool _positionMaskAll;
    private bool _rotationMaskAll;
    private bool _scaleMaskAll;

    private bool _hasPositionOffset;
    private bool _hasRotationOffset;
    private bool _hasScaleOffset;

    private Quaternion _rotationOffset;

    /// <summary>
    /// Last seen inspector values, compared so that derived flags are rebuilt only when a setting
    /// changed.
    /// </summary>
    private FollowType _cachedFollowType;
    private float _cachedFollowSpeed;
    private Vector3 _cachedPositionMask;
    private Vector3 _cachedRotationMask;
    private Vector3 _cachedScaleMask;
    private Vector3 _cachedPositionOffset;
    private Vector3 _cachedRotationOffsetEuler;
    private Vector3 _cachedScaleOffset;

    private void Awake()
    {
        _self = transform;
        RefreshCachedSettings(force: true);
    }

    /// <summary>
    /// RefreshCachedSettings never touches _self, so this is usable even if OnValidate runs before
    /// Awake.
    /// </summary>
    private void OnValidate()
    {
        RefreshCachedSettings(force: true);
    }

    private void OnEnable()
    {
        if (_self == null)
            _self = transform;

        RefreshCachedSettings(force: true);

        // Only BeforeRender mode hooks Application.onBeforeRender, and OnDisable removes the same
        // handler.
        if (updateMode == UpdateMode.BeforeRender)
            Application.onBeforeRender += BeforeRenderUpdate;
    }

    private void OnDisable()
    {
        if (updateMode == UpdateMode.BeforeRender)
            Application.onBeforeRender -= BeforeRenderUpdate;
    }

    private void Update()
    {
        if (updateMode == UpdateMode.Update)
            Tick(Time.deltaTime);
    }

    private void FixedUpdate()
    {
        // Passes fixedDeltaTime so smoothing advances per physics step.
        if (updateMode == UpdateMode.FixedUpdate)
            Tick(Time.fixedDeltaTime);
    }

    private void LateUpdate()
    {
        if (updateMode == UpdateMode.LateUpdate)
            Tick(Time.deltaTime);
    }

    private void BeforeRenderUpdate()
    {
        Tick(Time.deltaTime);
    }

    private void Tick(float deltaTime)
    {
        if (target == null)
            return;

        if (allowRuntimeSettingChanges)
            RefreshCachedSettings();

        if (!_usesAnyFollowType)
            return;

        // With followSpeed 10 and dt 0.02, t = 1 - e^-0.2 ≈ 0.181, closing about 18% of the gap.
        // Two ticks of 0.01 leave the same remainder, e^-0.2, so the result is frame-rate
        // independent.
        float t = _smooth ? 1f - Mathf.Exp(-followSpeed * deltaTime) : 1f;

        if (_usePosition)
            FollowPosition(t);

        if (_useRotation)
            FollowRotation(t);

        if (_useScale)
            FollowScale(t);
    }

    private void FollowPosition(float t)
    {
        // TransformVector applies the target's rotation and scale but not its position. An offset
        // of (0,0,1) on a target scaled 2 lands 2 units along its forward.
        Vector3 targetPosition = _hasPositionOffset
            ? target.position + target.TransformVector(positionOffset)
            : target.position;

        if (_positionMaskAll)
        {
            _self.position = _smooth
                ? Vector3.LerpUnclamped(_self.position, targetPosition, t)
                : targetPosition;

            return;
        }

        Vector3 currentPosition = _self.position;
        // A masked axis lerps toward its own current value and so stays put. Mask (1,0,1) follows
        // x and z only.
        targetPosition = new Vector3(
            positionMask.x != 0f ? targetPosition.x : currentPosition.x,
            positionMask.y != 0f ? targetPosition.y : currentPosition.y,
            positionMask.z != 0f ? targetPosition.z : currentPosition.z
        );

        _self.position = _smooth
            ? Vector3.LerpUnclamped(currentPosition, targetPosition, t)
            : targetPosition;
    }

    private void FollowRotation(float t)
    {
        // Right-multiplying applies the offset about the target's own axes. An offset of (0,90,0)
        // turns 90 degrees about the target's up.
        Quaternion targetRotation = _hasRotationOffset
            ? target.rotation * _rotationOffset
            : target.rotation;

        if (!_rotationMaskAll)
        {
            Quaternion currentRotation = _self.rotation;
            Vector3 euler = targetRotation.eulerAngles;
            Vector3 currentEuler = currentRotation.eulerAngles;

            // Masking is per Euler angle, and the mixed angles are rebuilt into a quaternion
            // afterwards.
            euler = new Vector3(
                rotationMask.x != 0f ? euler.x : currentEuler.x,
                rotationMask.y != 0f ? euler.y : currentEuler.y,
                rotationMask.z != 0f ? euler.z : currentEuler.z
            );

            targetRotation = Quaternion.Euler(euler);

            _self.rotation = _smooth
                ? Quaternion.SlerpUnclamped(currentRotation, targetRotation, t)
                : targetRotation;

            return;
        }

        _self.rotation = _smooth
            ? Quaternion.SlerpUnclamped(_self.rotation, targetRotation, t)
            : targetRotation;
    }

    private void FollowScale(float t)
    {
        // localScale is copied to localScale, so parent scales are not factored in.
        Vector3 targetScale = _hasScaleOffset
            ? target.localScale + scaleOffset
            : target.localScale;

        if (_scaleMaskAll)
        {
            _self.localScale = _smooth
                ? Vector3.LerpUnclamped(_self.localScale, targetScale, t)
                : targetScale;

            return;
        }

        Vector3 currentScale = _self.localScale;
        targetScale = new Vector3(
            scaleMask.x != 0f ? targetScale.x : currentScale.x,
            scaleMask.y != 0f ? targetScale.y : currentScale.y,
            scaleMask.z != 0f ? targetScale.z : currentScale.z
        );

        _self.localScale = _smooth
            ? Vector3.LerpUnclamped(currentScale, targetScale, t)
            : targetScale;
    }

    /// <summary>
    /// force is passed from Awake, OnValidate and OnEnable; otherwise each block runs only when its
    /// cached copy differs.
    /// </summary>
    private void RefreshCachedSettings(bool force = false)
    {
        if (force || _cachedFollowType != followType)
        {
            _cachedFollowType = followType;
            _usePosition = (followType & FollowType.Position) != 0;
            _useRotation = (followType & FollowType.Rotation) != 0;
            _useScale = (followType & FollowType.Scale) != 0;
            _usesAnyFollowType = _usePosition || _useRotation || _useScale;
        }

        // Approximately skips float noise, and any speed above 0 enables smoothing.
        if (force || !Mathf.Approximately(_cachedFollowSpeed, followSpeed))
        {
            _cachedFollowSpeed = followSpeed;
            _smooth = followSpeed > 0f;
        }

        if (force || _cachedPositionMask != positionMask)
        {
            _cachedPositionMask = positionMask;
            // This is exact equality, so (2,1,1) follows every axis but through the per-axis path.
            _positionMaskAll = positionMask == Vector3.one;
        }

        if (force || _cachedRotationMask != rotationMask)
        {
            _cachedRotationMask = rotationMask;
            _rotationMaskAll = rotationMask == Vector3.one;
        }

        if (force || _cachedScaleMask != scaleMask)
        {
            _cachedScaleMask = scaleMask;
            _scaleMaskAll = scaleMask == Vector3.one;
        }

        if (force || _cachedPositionOffset != positionOffset)
        {
            _cachedPositionOffset = positionOffset;
            _hasPositionOffset = positionOffset != Vector3.zero;
        }

        if (force || _cachedRotationOffsetEuler != rotationOffsetEuler)
        {
            _cachedRotationOffsetEuler = rotationOffsetEuler;
            _hasRotationOffset = rotationOffsetEuler != Vector3.zero;
            _rotationOffset = _hasRotationOffset
                ? Quaternion.Euler(rotationOffsetEuler)
                : Quaternion.identity;
        }

        if (force || _cachedScaleOffset != scaleOffset)
        {
            _cachedScaleOffset = scaleOffset;
            _hasScaleOffset = scaleOffset != Vector3.zero;
        }
    }
}
