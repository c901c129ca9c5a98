/*
 * Renders rear-view mirror images for the forklift with one shared camera. Awake configures that
 * camera once, then gives each mirror that has a RawImage its own texture. LateUpdate limits
 * rendering by Time.time: each tick draws either the next mirror in turn or all mirrors. Every
 * mirror render moves the camera, binds the texture, renders and unbinds, so the order of those
 * steps matters. OnDestroy frees the textures.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lightweight mirror renderer.
/// A single shared off-screen camera is moved onto each mirror anchor in turn
/// and renders into a per-mirror RenderTexture that is bound to a RawImage.
/// Avoids per-mirror camera GameObjects.
///
/// Setup notes:
/// - Assign one off-screen Camera; it is disabled and rendered manually.
/// - Set up cameraAnchor transforms (on the truck) that track the
///   actual mirror geometry. Each anchor defines the camera's position and rotation.
/// - Each MirrorView owns its own RenderTexture and the RawImage it feeds into.
/// </summary>
public class ForkliftMirrorRenderer : MonoBehaviour
{
    [Serializable]
    public class MirrorView
    {
        public Transform cameraAnchor;
        public RawImage rawImage;

        [Header("Optional Display Flip")]
        public bool flipHorizontal = true;
        public bool flipVertical;

        [HideInInspector]
        public RenderTexture renderTexture;
    }

    [Header("Render Texture")]
    [SerializeField] private int textureSize = 256;

    [Header("Performance")]
    [SerializeField] private float updatesPerSecond = 12f;
    [SerializeField] private bool spreadRenderingAcrossFrames = true;
    [SerializeField] private float farClip = 30f;

    [Header("Camera")]
    [SerializeField] private CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
    [SerializeField] private Color backgroundColor = Color.black;

    [SerializeField] private Camera mirrorCamera;
    [SerializeField] private MirrorView[] mirrors;
    [SerializeField] private LayerMask mirrorCullingMask;

    /// <summary>
    /// Round-robin cursor into mirrors, used only when spreading is on; it wraps back to 0 at
    /// mirrors.Length.
    /// </summary>
    private int mirrorIndex;
    /// <summary>
    /// Time.time before which LateUpdate skips rendering; it is pushed forward on every render
    /// tick.
    /// </summary>
    private float nextRenderTime;

    private void Awake()
    {
        SetupCamera();
        SetupMirrors();
    }

    private void LateUpdate()
    {
        if (mirrors == null || mirrors.Length == 0)
            return;

        if (Time.time < nextRenderTime)
            return;

        // Example: at 12 updates per second the interval is about 0.083 s; with spreading and
        // three mirrors, each mirror refreshes about four times a second.
        nextRenderTime = Time.time + (1f / updatesPerSecond);

        if (spreadRenderingAcrossFrames)
        {
            RenderMirror(mirrors[mirrorIndex]);
            mirrorIndex++;
            if (mirrorIndex >= mirrors.Length)
                mirrorIndex = 0;
        }
        else
        {
            for (int i = 0; i < mirrors.Length; i++)
                RenderMirror(mirrors[i]);
        }
    }

    private void SetupCamera()
    {
        if (!mirrorCamera)
            return;

        // Disabling the camera stops Unity from rendering it on its own, so only the manual Render
        // calls in RenderMirror draw it; the None eye mask keeps it out of stereo rendering.
        mirrorCamera.enabled = false;
        mirrorCamera.stereoTargetEye = StereoTargetEyeMask.None;
        mirrorCamera.cullingMask = mirrorCullingMask;
        mirrorCamera.farClipPlane = farClip;
        mirrorCamera.allowHDR = false;
        mirrorCamera.allowMSAA = false;
        mirrorCamera.clearFlags = clearFlags;
        mirrorCamera.backgroundColor = backgroundColor;
    }

    private void SetupMirrors()
    {
        foreach (MirrorView mirror in mirrors)
        {
            // A mirror without a RawImage gets no texture, so RenderMirror later skips it on the
            // renderTexture check.
            if (mirror == null || !mirror.rawImage)
                continue;

            // Square texture, textureSize pixels per side, with a 16-bit depth buffer.
            mirror.renderTexture = new RenderTexture(
                textureSize,
                textureSize,
                16,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB);

            mirror.renderTexture.name = mirror.rawImage.name + "_MirrorRT";
            mirror.renderTexture.useMipMap = false;
            mirror.renderTexture.autoGenerateMips = false;
            mirror.renderTexture.antiAliasing = 1;
            mirror.renderTexture.filterMode = FilterMode.Bilinear;
            mirror.renderTexture.Create();

            mirror.rawImage.texture = mirror.renderTexture;
            mirror.rawImage.color = Color.white;

            // Keep RawImage.color white. UV rect flips the sampled image cheaply (no shader/material cost).
            ApplyRawImageFlip(mirror);
        }
    }

    private void ApplyRawImageFlip(MirrorView mirror)
    {
        // Example: horizontal flip only gives Rect(1, 0, -1, 1), so u is sampled from 1 down to 0
        // and the image is mirrored left to right; no flips give the identity (0, 0, 1, 1).
        float x = mirror.flipHorizontal ? 1f : 0f;
        float y = mirror.flipVertical ? 1f : 0f;

        float width = mirror.flipHorizontal ? -1f : 1f;
        float height = mirror.flipVertical ? -1f : 1f;

        mirror.rawImage.uvRect = new Rect(x, y, width, height);
    }

    private void RenderMirror(MirrorView mirror)
    {
        if (!mirrorCamera || mirror == null || !mirror.cameraAnchor || !mirror.renderTexture)
            return;

        mirrorCamera.transform.SetPositionAndRotation(
            mirror.cameraAnchor.position,
            mirror.cameraAnchor.rotation);

        mirrorCamera.targetTexture = mirror.renderTexture;
        mirrorCamera.Render();
        // Clearing the target keeps the shared camera from holding the last mirror's texture; the
        // next RenderMirror call binds its own texture again.
        mirrorCamera.targetTexture = null;
    }

    public void RenderAllMirrorsNow()
    {
        if (mirrors == null)
            return;

        for (int i = 0; i < mirrors.Length; i++)
            RenderMirror(mirrors[i]);
    }

    /// <summary>
    /// Disabling the component stops only the timed rendering in LateUpdate; RenderAllMirrorsNow
    /// still draws all the mirrors.
    /// </summary>
    public void SetMirrorRenderingEnabled(bool isEnabled)
    {
        enabled = isEnabled;
    }

    private void OnDestroy()
    {
        if (mirrors == null)
            return;

        foreach (MirrorView mirror in mirrors)
        {
            if (mirror != null && mirror.renderTexture)
            {
                // Release frees the GPU memory, and Destroy removes the texture objects created in
                // SetupMirrors.
                mirror.renderTexture.Release();
                Destroy(mirror.renderTexture);
            }
        }
    }
}
