/*
 * Animates a preview camera and its rig by easing from stored start values to end values.
 * StartLerp captures the current values and targets and sets channel flags. Update then advances
 * one shared timer, samples lerpCurve at timer / maxLerpTime, writes the result to
 * _lerpingTransform, and clears everything once the timer reaches maxLerpTime. The rotate buttons
 * turn this rig's local rotation, zoom moves the camera's local z, and snaps move the camera to
 * snapPoints. Most actions are ignored while an animation runs; SnapTo jumps instead.
 */
using Recognissimo.Phonemes;
using UnityEngine;
using UnityEngine.UIElements;

public class PreviewCameraRigControl : MonoBehaviour
{
    /// <summary>
    /// The bits of a snap point's index: a male avatar, the camera zoomed in, the full body framed.
    /// </summary>
    [System.Flags]
    public enum Mode { Male = 1, Zoom = 2, Full = 4 }

    public Transform cameraTransform;
    /// <summary>
    /// Degrees turned around y per rotate step.
    /// </summary>
    public float angle = 15;
    /// <summary>
    /// Change in the camera's local z per zoom step.
    /// </summary>
    public float zoomIncrement = 0.1f;

    public AnimationCurve lerpCurve;
    /// <summary>
    /// Seconds per animation; the curve is sampled as elapsed time divided by this.
    /// </summary>
    public float maxLerpTime = 1;

    public Transform[] snapPoints;

    Vector3 _startingPosition;
    Vector3 _endingPosition;
    Quaternion _startingRotation;
    Quaternion _endingRotation;
    /// <summary>
    /// Each flag drives one channel in Update, and all of them are cleared together when time runs
    /// out.
    /// </summary>
    bool _isTranslating;
    bool _isRotating;
    bool _isZooming;
    bool _isLocalRotating;
    float _lerpTime;
    float _startingZoom;
    float _endingZoom;
    /// <summary>
    /// Either cameraTransform or this rig's own transform, chosen in StartLerp.
    /// </summary>
    Transform _lerpingTransform;

    void Start()
    {
        // The snap runs before the camera values are read, so the start values below match the
        // snapped pose.
        if (snapPoints.Length > 0)
        {
            SnapNoLerp(0);
        }

        _isTranslating = false;
        _isRotating = false;
        _isLocalRotating = false;
        _isZooming = false;
        _lerpTime = 0;
        Vector3 camLocalStartPostion = cameraTransform.localPosition;

        _startingZoom = camLocalStartPostion.z;
        _endingZoom = camLocalStartPostion.z;

        Vector3 camStartPosition = cameraTransform.position;
        Quaternion camStartRotation = cameraTransform.rotation;

        _startingPosition = camStartPosition;
        _endingPosition = camStartPosition;

        _startingRotation = camStartRotation;
        _endingRotation = camStartRotation;
    }

    void Update()
    {
        if (_isTranslating || _isRotating || _isZooming || _isLocalRotating)
        {
            _lerpTime += Time.deltaTime;
        }

        if (_isTranslating)
        {
            // Example: with maxLerpTime 1 and 0.5 s elapsed, the curve is sampled at 0.5.
            _lerpingTransform.position = Vector3.Lerp(_startingPosition, _endingPosition, lerpCurve.Evaluate(_lerpTime / maxLerpTime));
        }

        if (_isRotating)
        {
            _lerpingTransform.rotation = Quaternion.Lerp(_startingRotation, _endingRotation, lerpCurve.Evaluate(_lerpTime / maxLerpTime));
        }

        if (_isLocalRotating)
        {
            _lerpingTransform.localRotation = Quaternion.Lerp(_startingRotation, _endingRotation, lerpCurve.Evaluate(_lerpTime / maxLerpTime));
        }

        if (_isZooming)
        {
            // Zoom writes x and y as 0 and keeps only the eased z.
            _lerpingTransform.localPosition = new Vector3(0, 0, Mathf.Lerp(_startingZoom, _endingZoom, lerpCurve.Evaluate(_lerpTime / maxLerpTime)));
        }

        // The frame that crosses the limit still applies its values first, then all state is
        // cleared.
        if (_lerpTime >= maxLerpTime)
        {
            _isTranslating = false;
            _isRotating = false;
            _isLocalRotating = false;
            _isZooming = false;
            _lerpTime = 0;
            _lerpingTransform = null;
        }
    }

    /// <summary>
    /// Defaults to the camera. Every flag is reset first, so a running animation stops where it is
    /// and only the channels given here run.
    /// </summary>
    void StartLerp(Vector3? newPosition = null, Quaternion? newRotation = null, float? newZoom = null, Quaternion? newLocalRotation = null, Transform lerpTransform = null)
    {
        if (lerpTransform == null)
        {
            lerpTransform = cameraTransform;   
        }

        _isRotating = false;
        _isLocalRotating = false;
        _isTranslating = false;
        _isZooming = false;

        if (newPosition != null)
        {
            _startingPosition = lerpTransform.position;
            _endingPosition = newPosition.Value;
            _isTranslating = true;
        }

        if (newRotation != null)
        {
            _startingRotation = lerpTransform.rotation;
            _endingRotation = newRotation.Value;
            _isRotating = true;
        }

        // Local rotation shares the rotation start and end fields, so it is used only when no
        // world rotation is given.
        if (newRotation == null && newLocalRotation != null)
        {
            _startingRotation = lerpTransform.localRotation;
            _endingRotation = newLocalRotation.Value;
            _isLocalRotating = true;
        }

        if (newZoom != null)
        {
            _startingZoom = lerpTransform.localPosition.z;
            _endingZoom = newZoom.Value;
            _isZooming = true;
        }

        _lerpingTransform = lerpTransform;
        _lerpTime = 0;
    }

    public void RotateLeft()
    {
        if (_isTranslating || _isRotating || _isZooming || _isLocalRotating)
        {
            return;
        }

        // Turns the rig, not the camera, by -angle around y from its current local rotation; with
        // angle 15, 0° becomes -15°.
        StartLerp(null, null, null, transform.localRotation * Quaternion.Euler(0, -angle, 0), transform);
    }
    public void RotateRight()
    {
        if (_isTranslating || _isRotating || _isZooming || _isLocalRotating)
        {
            return;
        }

        StartLerp(null, null, null, transform.localRotation * Quaternion.Euler(0, angle, 0), transform);
    }
    
    public void ResetRotate()
    {

        // Instant, with no easing.
        transform.localRotation = Quaternion.Euler(0, 0, 0);
    }public void ResetRotateSmooth()
    {
        // Has no busy check, so it replaces any animation in progress.
        StartLerp(null, null, null, Quaternion.Euler(0, 0, 0), transform);
    }

    public void ZoomIn()
    {
        if (_isTranslating || _isRotating || _isZooming || _isLocalRotating)
        {
            return;
        }

        // Example: local z -2 with increment 0.1 targets -1.9.
        StartLerp(null, null, cameraTransform.localPosition.z + zoomIncrement);
    }

    public void ZoomOut()
    {
        if (_isTranslating || _isRotating || _isZooming || _isLocalRotating)
        {
            return;
        }

        StartLerp(null, null, cameraTransform.localPosition.z - zoomIncrement);
    }

    public void SnapTo(int index)
    {
        // Valid indices run from 0 to snapPoints.Length - 1.
        if (index > snapPoints.Length - 1 || index < 0)
        {
            Debug.LogError("Snap index out of range");
            return;
        }

        if (_isTranslating || _isRotating || _isZooming || _isLocalRotating)
        {
            // During an animation the snap jumps at once instead of waiting.
            SnapNoLerp(index);
            return;
        }

        // Eases only the camera's position and rotation; zoom is left unchanged.
        StartLerp(snapPoints[index].position, snapPoints[index].rotation);
    }

    public void SnapNoLerp(int index)
    {
        if (index > snapPoints.Length - 1 || index < 0)
        {
            Debug.LogError("Snap index out of range");
            return;
        }

        _isTranslating = false;
        _isRotating = false;
        _isLocalRotating = false;
        _isZooming = false;
        _lerpTime = 0;
        // Clears the animation so Update does not overwrite the jump on the next frame.
        _lerpingTransform = null;

        cameraTransform.SetPositionAndRotation(snapPoints[index].position, snapPoints[index].rotation);
    }
}
