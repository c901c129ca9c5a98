/*
 * Shows a brief splash image in front of the XR headset at startup, outside the editor, when
 * project settings enable it. Display runs before the first scene loads and builds a hidden,
 * persistent object on its own layer, with a camera that renders only that layer, the loaded
 * material and a generated mesh. Start fades the material in, holds it, fades it out and then
 * destroys the object. Meanwhile Update draws the mesh each frame along a rotation that lags the
 * head and stops following it once the head settles.
 */
using System.Collections;
using GarbeNix.Project;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;
using ProjectInfo = GarbeNix.Project.ProjectInfo;

namespace GarbeNix.SplashScreen
{
    [AddComponentMenu("")]
    [DisallowMultipleComponent]
    [HelpURL("https://docs.xrplatform.example/")]
    internal sealed class SplashScreen : MonoBehaviour
    {
        private const string MaterialPath = "Portico SplashScreen";
        private const float Duration = 2;
        private const float Distance = 3.5f;
        private const float Smoothing = 4f;
        private const int Layer = 30;
        private const float MaxAngleTolerance = 20f;
        private const float MinAngleTolerance = 2f;
        private const float RotateCooldown = 0.5f;
        private const float FadeTime = 0.5f;

        /// <summary>
        /// Resting freezes the target rotation; Cooldown and Rotating let it follow the head.
        /// </summary>
        private enum State
        {
            Resting = 0,
            Cooldown = 1,
            Rotating = 2
        }

        private static readonly int ColorProperty = Shader.PropertyToID("_Color");

        private readonly AnimationCurve _curve = new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0));
        private readonly Vector3 _scale = new Vector3(2, 2, 1f);

        private Camera _camera;
        private float _cooldownStartTime;
        private InputDevice _device;
        private Material _material;
        private Mesh _mesh;
        private Quaternion _rotation;
        private Quaternion _targetRotation;
        /// <summary>
        /// Starts in Rotating so the target tracks the head until it first settles.
        /// </summary>
        private State _state = State.Rotating;

        private IEnumerator Start()
        {
            _material.SetColor(ColorProperty, Color.black);
            // Two frame ends pass first, during which Update may already have set the transform
            // from the head device, so CenterNow reads a head pose.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            CenterNow();

            var t = 0f;
            while (t < 1f)
            {
                // Uses scaled Time.deltaTime, so with FadeTime 0.5 s at a steady 60 fps t reaches
                // 1 after about 30 frames; the hold below uses real time instead.
                t += Time.deltaTime / FadeTime;
                _material.SetColor(ColorProperty, Color.Lerp(Color.black, Color.white, _curve.Evaluate(t)));
                yield return null;
            }

            yield return new WaitForSecondsRealtime(Duration);

            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / FadeTime;
                _material.SetColor(ColorProperty, Color.Lerp(Color.white, Color.black, _curve.Evaluate(t)));
                yield return null;
            }

            _material.SetColor(ColorProperty, Color.black);
            yield return new WaitForEndOfFrame();

            _camera.enabled = false;
            // Destroying the object also runs OnDisable, which unloads the material and destroys
            // the mesh.
            Destroy(gameObject);
        }

        private void Update()
        {
            var device = GetDevice();
            if (device.isValid && device.TryGetFeatureValue(CommonUsages.deviceRotation, out var rotation))
            {
                transform.rotation = rotation;
            }

            var target = GetTargetRotation();
            var deltaAngle = Quaternion.Angle(target, _rotation);
            // Beyond 20° the panel starts following again; at 2° or less it must stay settled for
            // over 0.5 s of real time in Cooldown before Resting freezes it; between 2° and 20°
            // the state is left as it is.
            if (deltaAngle > MaxAngleTolerance)
            {
                _state = State.Rotating;
            }
            else if (deltaAngle <= MinAngleTolerance)
            {
                var currentTime = Time.realtimeSinceStartup;
                switch (_state)
                {
                    case State.Cooldown when currentTime - _cooldownStartTime > RotateCooldown:
                        _state = State.Resting;
                        break;

                    case State.Rotating:
                        _cooldownStartTime = currentTime;
                        _state = State.Cooldown;
                        break;
                }
            }

            // Only while Resting does _targetRotation stay fixed, so head movements under 20° then
            // leave the panel in place.
            if (_state != State.Resting)
            {
                _targetRotation = target;
            }

            // Covers a fraction 4 × frame time of the remaining angle each frame, about 4.4% at 90
            // fps, so the panel eases toward the target instead of snapping.
            _rotation = Quaternion.SlerpUnclamped(_rotation, _targetRotation, Smoothing * Time.unscaledDeltaTime);

            var matrix = Matrix4x4.TRS(transform.position, _rotation, _scale);
            Graphics.DrawMesh(_mesh, matrix, _material, Layer, _camera);
        }

        private void CenterNow()
        {
            _rotation = GetTargetRotation();
            _targetRotation = _rotation;
        }

        private void OnDisable()
        {
            Resources.UnloadAsset(_material);
            Destroy(_mesh);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Display()
        {
            if (Application.isEditor)
            {
                return;
            }

            if (!Portico.IsAvailable)
            {
                return;
            }

            var projectInfo = PorticoSettings.Get<ProjectInfo>();
            if (!projectInfo.SplashScreen.Enabled)
            {
                return;
            }

            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
            const HideFlags hideFlags = HideFlags.HideAndDontSave;

            var gameObject = new GameObject("GarbeNix Splash Screen") { transform = { position = new Vector3(240, -240, 240) } };
            gameObject.hideFlags = hideFlags;
            gameObject.layer = Layer;
            DontDestroyOnLoad(gameObject);

            var splashScreen = gameObject.AddComponent<SplashScreen>();
            // LoadMaterial must run before GenerateMesh, which reads the material's main texture.
            splashScreen.LoadMaterial();
            splashScreen.CreateCamera();
            splashScreen.GenerateMesh();
        }

        private void LoadMaterial()
        {
            _material = Resources.Load<Material>(MaterialPath);
        }

        private void CreateCamera()
        {
            _camera = gameObject.AddComponent<Camera>();
            _camera.backgroundColor = new Color(0, 0, 0, 0);
            // The culling mask holds only layer 30, and depth 100 makes this camera render after
            // cameras of lower depth; the far plane is 3.5 + 2 = 5.5.
            _camera.cullingMask = 1 << Layer;
            _camera.depth = 100f;
            _camera.nearClipPlane = 0.1f;
            _camera.farClipPlane = Distance + Mathf.Abs(_scale.x);
            _camera.useOcclusionCulling = false;
            _camera.clearFlags = CameraClearFlags.Color;
        }

        private void GenerateMesh()
        {
            var texture = _material.mainTexture;
            // The half-height follows the texture's aspect: a 1024×512 texture gives 0.25, so the
            // image face is 1 wide and 0.5 tall before the (2, 2, 1) scale; with no texture it is
            // square.
            var yScale = texture == null ? 0.5f : (float)texture.height / texture.width * 0.5f;

            // The first four vertices form the image face at z = 3.5; the others join it to a
            // square at z = -1.75, closing a shell around the origin where the camera sits.
            _mesh = new Mesh
            {
                vertices = new[]
                {
                    new Vector3(-0.5f, yScale, Distance),
                    new Vector3(-0.5f, -yScale, Distance),
                    new Vector3(0.5f, -yScale, Distance),
                    new Vector3(0.5f, yScale, Distance),
                    new Vector3(-0.5f, 0.5f, -1.75f),
                    new Vector3(-0.5f, -0.5f, -1.75f),
                    new Vector3(0.5f, -0.5f, -1.75f),
                    new Vector3(0.5f, 0.5f, -1.75f),
                    new Vector3(-0.5f, -0.5f, -1.75f),
                    new Vector3(0.5f, -0.5f, -1.75f)
                },
                triangles = new[]
                {
                    0, 2, 1,
                    0, 3, 2,
                    7, 4, 8,
                    7, 8, 9,
                    4, 3, 0,
                    4, 7, 3,
                    1, 2, 5,
                    5, 2, 6,
                    4, 0, 1,
                    5, 4, 1,
                    3, 7, 2,
                    7, 6, 2
                },
                uv = new[]
                {
                    new Vector2(0, 1),
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(1, 1),
                    new Vector2(0, 1),
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(1, 1),
                    new Vector2(0, 1),
                    new Vector2(1, 1)
                }
            };

            _mesh.Optimize();
            // After upload the CPU copy is released, so the mesh cannot be read or changed
            // afterwards.
            _mesh.UploadMeshData(markNoLongerReadable: true);
        }

        private Quaternion GetTargetRotation()
        {
            // Keeps the head's pitch and yaw and drops roll, so the panel never tilts sideways.
            var euler = transform.rotation.eulerAngles;
            return Quaternion.Euler(euler.x, euler.y, 0f);
        }

        private InputDevice GetDevice()
        {
            if (_device.isValid)
            {
                return _device;
            }

            var device = InputDevices.GetDeviceAtXRNode(XRNode.Head);
            // Until a head device reports a rotation, the invalid cached device is returned and
            // Update leaves the transform alone.
            if (!device.isValid || !device.TryGetFeatureValue(CommonUsages.deviceRotation, out var rotation))
            {
                return _device;
            }

            _device = device;
            // On first discovery the panel snaps to the head instead of easing from the identity
            // rotation.
            transform.rotation = rotation;

            CenterNow();
            return _device;
        }
    }
}
