/*
 * Drives a microscope view of a snapped slide. OnSnap accepts only objects with
 * SnappableToMicroscope, makes per-slide copies of the image and blur materials, and refreshes
 * pan, zoom, focus and texture. The dial callbacks mark module objectives and refresh only what
 * each dial affects. Zoom also refreshes focus and texture, because blur and the shown image
 * depend on it. Update eases the lens turret toward the angle chosen by the latest zoom. After
 * OnUnSnap the dials still move the lenses and the light but skip the screen changes.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

namespace BrabeMex.Microscope
{
    public class Microscope : MonoBehaviour
    {
        private static readonly int BlurProperty = Shader.PropertyToID("_Size");

        [Header("Transforms")] [SerializeField]
        private Transform snapPos;

        [SerializeField] private Transform snapPosCentered;
        [SerializeField] private Transform lenses;

        [Header("Screen")] [SerializeField] private Renderer screen;
        [SerializeField] private TMPro.TextMeshPro zoomInfo, panInfo;

        [Header("Camera")]
        [SerializeField] private Camera microCam;
        [SerializeField] private Renderer bigVersion;
        [SerializeField] private Renderer blurPlane;

        [SerializeField] private Light camLight;

        [Header("Dials")]
        [SerializeField] private NewGrabbableDial panXDial;

        [SerializeField] private NewGrabbableDial panYDial, zoomDial, focusDial;

        [Header("Animation")] [SerializeField] private float transitionTime = 0.5f;

        [Space] public UnityEvent startUsingMicroscope;
        [Space] public UnityEvent stopUsingMicroscope;

        private SnappableToMicroscope _currSnapped;
        private Material _bigMat;
        private Material _blurMat;

        #region Dial Variables

        private float _panX, _panY, _zoom, _focus;

        #endregion

        #region Animation Variables

        private float _targetAngle, _startAngle;

        // LENSE ROTATION
        private float _lenseRotT;

        #endregion

        #region Constants

        // PANNING
        private const float
            PanningClamp = 0.25f,
            SmallPanningClamp = 0.035f,
            MillimetersMax = 10f;

        private const float BlurMax = 0.867f;

        private const float BlurScale1 = 0.15f;


        private const float BlurScale0 = 0.05f;

        private const float
            LightMin = 2f,
            LightMax = 6.5f;

        /// <summary>
        /// Turret angles for the x4, x10 and x40 objectives, a third of a turn apart.
        /// </summary>
        private const float
            Angle1 = 0,
            Angle2 = 120,
            Angle3 = 240;

        #endregion

        private void Start()
        {
            var orgTex = microCam.targetTexture;
            // The camera's texture is duplicated so this microscope renders to its own texture
            // instead of the shared asset. The screen gets a copied material that shows it.
            orgTex = new RenderTexture(orgTex);
            microCam.targetTexture = orgTex;
            screen.material = new Material(screen.material) { mainTexture = orgTex };
        }

        private void Update()
        {
            // LENSE ROTATION
            _lenseRotT += Time.deltaTime * (1 / transitionTime);

            // Clamping holds the lerp at the target. With a transitionTime of 0.5, the turn
            // completes after 0.5 s.
            if (_lenseRotT > 1) _lenseRotT = 1;

            var currAngle = Mathf.Lerp(_startAngle, _targetAngle, _lenseRotT);

            lenses.localEulerAngles = new Vector3(0, currAngle, 0);
        }

        public void OnSnap(Autohand.PlacePoint p, Autohand.Grabbable g)
        {
            // Objects without the component are ignored entirely, and no events fire for them.
            if (!g.TryGetComponent(out SnappableToMicroscope snappable)) return;
            _currSnapped = snappable;

            startUsingMicroscope.Invoke();
            LabReport.Instance.AddWithTimeStamp("Put object under microscope");

            // The materials are copied so that blur and image changes do not alter the shared
            // materials.
            _bigMat = new Material(bigVersion.material);
            _blurMat = new Material(blurPlane.material);

            UpdatePan();
            UpdateZoom();
            UpdateFocus();
            UpdateTexture();
        }

        public void OnUnSnap(Autohand.PlacePoint p, Autohand.Grabbable g)
        {
            stopUsingMicroscope.Invoke();
            LabReport.Instance.AddWithTimeStamp("Removed object from under microscope");

            _blurMat = null;
            _bigMat = null;
            _currSnapped = null;
        }

        public void OnZoomKnob()
        {
            VXRLModuleCompletion.CompleteObjective(2);
            UpdateZoom();
            UpdateFocus();
            UpdateTexture();
        }

        public void OnPanKnobs()
        {
            VXRLModuleCompletion.CompleteObjective(1);
            UpdatePan();
        }

        public void OnFocusKnob()
        {
            VXRLModuleCompletion.CompleteObjective(3);
            UpdateFocus();
        }

        private void UpdateZoom()
        {
            var magnification = 0f;
            _zoom = zoomDial.GetCurrentValue();
            Debug.Log($"updated zoom: {_zoom} current slide is {_currSnapped}");

            // [0, 0.5) selects x4 at 0°, [0.5, 1) selects x10 at 120°, and values of 1 or more, or
            // NaN, select x40 at 240°. A negative value matches no case, which leaves
            // magnification at 0 and the target angle unchanged. For example, 0.7 selects x10.
            switch (_zoom)
            {
                case < .5f and >= 0:
                    magnification = 4; // x4
                    _targetAngle = Angle1;
                    break;
                case < 1 and >= .5f:
                    _targetAngle = Angle2;
                    magnification = 10; // x10
                    break;
                case >= 1 or float.NaN: 
                    _targetAngle = Angle3;
                    magnification = 40; // x40
                    break;
            }

            // The turn starts from the current rotation, so a turn that is interrupted midway
            // continues from where it is.
            _startAngle = lenses.localEulerAngles.y;
            _lenseRotT = 0;

            if (!_currSnapped) return;
            zoomInfo.text = $"{magnification:0.0}x";
        }


        private void UpdatePan()
        {
            // Lerp clamps its input, so the pan always lies in -1..1. For example, a dial value of
            // 0.75 gives 0.5, which is shown as "+5.0mm".
            _panX = Mathf.Lerp(-1, 1, panXDial.GetCurrentValue());
            _panY = Mathf.Lerp(-1, 1, panYDial.GetCurrentValue());

            if (!_currSnapped) return;
            panInfo.text = $"x: {(_panX > 0 ? "+" : "")}{_panX * MillimetersMax:0.0}mm\n" +
                           $"y: {(_panY > 0 ? "+" : "")}{_panY * MillimetersMax:0.0}mm";

            // The magnified image moves opposite to the dial, by up to 0.25 local units on each
            // axis.
            bigVersion.transform.localPosition =
                new Vector3(
                    PanningClamp * _panX * -1,
                    PanningClamp * _panY * -1,
                    -0.1f);

            var trans = snapPos.transform;
            // The slide itself moves opposite to the dial too, by up to 0.035 units along the snap
            // point's right and forward axes.
            trans.position = snapPosCentered.position + SmallPanningClamp * _panX * -1 * trans.right +
                             SmallPanningClamp * _panY * -1 * trans.forward;
            _currSnapped.transform.position = trans.position;
        }

        private void UpdateFocus()
        {
            // The zoom angle is scaled so that its full range spans 360°, then subtracted from the
            // focus angle and divided by 84. Zero means sharp. For example, with a zoom maximum of
            // 180 and a zoom angle of 90, the offset is 180, and a focus angle of 222 gives 0.5.
            _focus = (focusDial.GetCurrentAngle() - zoomDial.GetCurrentAngle() * (360f/zoomDial.MaximumAngle)) / 84f;

            // The light runs from 2 at sharp focus up to 6.5 at |focus| of 1 or more.
            camLight.intensity = (LightMax - LightMin) * Mathf.Abs(Mathf.Clamp(_focus, -1, 1)) + LightMin;

            if (!_currSnapped) return;

            // Within ±1, blur grows with the square root of |focus|. Beyond that, a log base 6
            // term is added to BlurMax, and both branches equal BlurMax at 1. Both are scaled by
            // 0.05 + zoom × 0.15, so a focus of 0.25 at zoom 0 gives about 0.0217.
            if (Mathf.Abs(_focus) <= 1)
                _blurMat.SetFloat(BlurProperty, BlurMax * Mathf.Sqrt(Mathf.Abs(_focus)) * (BlurScale0 + _zoom * BlurScale1));
            else
                _blurMat.SetFloat(BlurProperty, (BlurMax + Mathf.Log(Mathf.Abs(_focus), 6) / 7) * (BlurScale0 + _zoom * BlurScale1));

            // Reassigning the material applies the copy to the renderer.
            blurPlane.material = _blurMat;
        }

        private void UpdateTexture()
        {
            if (!_currSnapped) return;
            Debug.Log($"updating texture, zoom is {_zoom}");
            // Uses the same ranges as UpdateZoom. A negative zoom keeps the current texture.
            _bigMat.mainTexture = _zoom switch
            {
                < 0.5f and >= 0 => _currSnapped.x4,
                < 1 and >= 0.5f => _currSnapped.x10,
                >= 1 or float.NaN => _currSnapped.x40,
                _ => _bigMat.mainTexture,
            };

            bigVersion.material = _bigMat;
        }

    }
}
