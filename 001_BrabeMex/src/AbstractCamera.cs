/*
 * Base class for a networked handheld camera. On the owning client, OnPhotonInstantiate points the
 * render camera at a 910×512 preview texture and shows it on the preview mesh. Other clients get a
 * black unlit material and a disabled camera. The Username and Status setters rebuild a translated
 * label only when the value changes. The input handlers do nothing until OnPhotonInstantiate has
 * set IsMine, and the lock toggles and OnLetGo re-apply rotation through SetRot. OnDestroy frees
 * the texture and material this class created.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using BrabeMex.Startup;
using Autohand.Demo;
using CreatorSpace;
using Photon.Voice.Unity;
using SELSABEX.Subtitles;
using SELSABEXTranslationHandler = VXRLTranslationHandler;
using SELSABEXTranslation = VXRLTranslation;

public abstract class AbstractCamera : PunStateMachine, IPunInstantiateMagicCallback,
    IDefaultProvider<float>, IDefaultProvider<Texture>
{
    [Header("General Settings")]
    [SerializeField] protected Camera renderCamera;
    [SerializeField] protected TextMeshPro userText;
    [SerializeField] protected bool saveLocal;
    [SerializeField] protected bool uploadToNexus;

    [SerializeField] protected MeshRenderer previewRenderer;

    protected BrabeMexContextMenuProvider ContextMenuProvider;
    protected RenderTexture PreviewTexture;
    protected Material PreviewMaterial;

    private string _username;
    protected string Username
    {
        get => _username;
        set
        {
            // Skipping equal values keeps UpdateUserText from re-translating the label when
            // nothing changed.
            if (_username == value)
            {
                return;
            }
            _username = value;
            UpdateUserText();
        }
    }

    private string _status;
    protected string Status
    {
        get => _status;
        set
        {
            if (_status == value)
            {
                return;
            }
            _status = value;
            UpdateUserText();
        }
    }

    /// <summary>
    /// Starts at 5 and is changed only by OnSetTimerDuration, and only while no timer run is in
    /// progress.
    /// </summary>
    protected float TimerDuration { get; set; } = 5f;
    protected bool IsWorking { get; set; }

    /// <summary>
    /// The private setter is used only in OnPhotonInstantiate, so before that callback IsMine is
    /// false and every owner-only handler returns early.
    /// </summary>
    protected bool IsMine { get; private set; }
    protected bool IsHeld { get; private set; }

    public bool RollLock { get; protected set; }
    public bool PitchLock { get; protected set; }

    public abstract void OnTimerButtonPressed();

    // Input

    public virtual void OnPhotoButtonPressed()
    {
        if (!IsMine)
        {
            return;
        }

        // The base class only records the held state; subclasses decide what holding the button
        // does.
        IsHeld = true;
    }

    public virtual void OnPhotoButtonReleased()
    {
        if (!IsMine)
        {
            return;
        }

        IsHeld = false;
    }

    public virtual void ToggleRollLock()
    {
        if (!IsMine)
        {
            return;
        }

        RollLock = !RollLock;
        SetRot();
    }

    public virtual void TogglePitchLock()
    {
        if (!IsMine)
        {
            return;
        }

        PitchLock = !PitchLock;
        SetRot();
    }

    public virtual void OnSetTimerDuration(float value)
    {
        if (!IsMine)
        {
            return;
        }

        // The duration is frozen while IsWorking is true, so a running timer keeps the value it
        // started with.
        if (IsWorking)
        {
            return;
        }

        TimerDuration = value;
    }

    public void OnLetGo()
    {
        if (!IsMine)
        {
            return;
        }

        SetRot();
    }

    // Handling

    public override void Update()
    {
        base.Update();

        // The name is filled in from the Photon owner's nickname. If that nickname is empty, this
        // check runs again on every frame until a non-empty value arrives.
        if (string.IsNullOrEmpty(Username))
        {
            Username = photonView.Owner.NickName;
        }
    }

    public virtual void UpdateUserText()
    {
        // The username is passed as a plain argument to the label key, while Status is wrapped as
        // a nested translation, so it is itself treated as a key.
        SELSABEXTranslationHandler.TranslateImmediate(userText, "vxrltool_camera_usertext", Username, new SELSABEXTranslation(Status));
    }

    // PUN callback

    public virtual void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Ownership decides the whole preview setup: only the owner ever renders, so remote copies
        // cost no camera pass.
        IsMine = photonView.IsMine;

        if (IsMine)
        {
            ContextMenuProvider = GetComponentInChildren<BrabeMexContextMenuProvider>();

            ConfigurePreviewCamera();
            // The texture is created before the material so it can be assigned as the material's
            // main texture and as the camera target.
            PreviewTexture = CreatePreviewTexture(910, 512);

            PreviewMaterial = new Material(Shader.Find("Unlit/Texture"))
            {
                mainTexture = PreviewTexture
            };

            renderCamera.targetTexture = PreviewTexture;
        }
        else
        {
            // Remote copies show a flat black screen instead of a live image, and their camera is
            // turned off.
            PreviewMaterial = new Material(Shader.Find("Unlit/Color"))
            {
                color = Color.black
            };

            renderCamera.enabled = false;
        }

        previewRenderer.material = PreviewMaterial;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Release frees the GPU buffer and Destroy frees the Unity object. Both calls are guarded
        // because non-owners never create a texture.
        if (PreviewTexture)
        {
            PreviewTexture.Release();
        }

        if (PreviewTexture)
        {
            Destroy(PreviewTexture);
        }

        if (PreviewMaterial)
        {
            Destroy(PreviewMaterial);
        }
    }

    // Provider

    float IDefaultProvider<float>.ProvideDefault(int num)
    {
        // Index 0 supplies the current timer duration; any other index gets 0.
        return num == 0 ? TimerDuration : 0f;
    }

    Texture IDefaultProvider<Texture>.ProvideDefault(int num)
    {
        // Index 0 supplies the live preview texture, which is null on non-owners; any other index
        // gets null.
        return num == 0 ? PreviewTexture : null;
    }

    // Helper

    /// <summary>
    /// Applies settings to the render camera for the preview.
    /// </summary>
    protected void ConfigurePreviewCamera()
    {
        if (renderCamera == null)
        {
            return;
        }

        // These settings keep the preview a cheap flat render: no headset eye target, no HDR or
        // MSAA, no color or depth copies, and no XR rendering.
        renderCamera.stereoTargetEye = StereoTargetEyeMask.None;
        renderCamera.allowHDR = false;
        renderCamera.allowMSAA = false;

        var renderCameraDesc = renderCamera.GetUniversalAdditionalCameraData();
        renderCameraDesc.requiresColorOption 	= CameraOverrideOption.Off;
        renderCameraDesc.requiresDepthOption 	= CameraOverrideOption.Off;
        renderCameraDesc.allowXRRendering		= false;
    }

    /// <summary>
    /// Creates the render texture for the preview.
    /// </summary>
    /// <param name="width">The width of the render texture.</param>
    /// <param name="height">The height of the render texture.</param>
    protected static RenderTexture CreatePreviewTexture(int width, int height)
    {
        // The texture has a 24-bit depth buffer, one sample and no mips. sRGB is set only when the
        // project uses linear color space, so the preview shows colors the same way the main view
        // does.
        var outputRt = new RenderTexture(new RenderTextureDescriptor(width, height, RenderTextureFormat.ARGB32, 24)
        {
            msaaSamples = 1,
            sRGB = QualitySettings.activeColorSpace == ColorSpace.Linear,
            useMipMap = false,
            autoGenerateMips = false
        })
        {
            name = "PreviewTexture"
        };

        // Create allocates the GPU resource at once, instead of on first use as a camera target.
        outputRt.Create();

        return outputRt;
    }

    /// <summary>
    /// Sets the rotation of the camera based on the lock constraints.
    /// </summary>
    protected void SetRot()
    {
        // Locked axes are zeroed and yaw is always kept. For example, angles (30, 90, 15) with
        // pitch locked and roll free become (0, 90, 15).
        var xRot = transform.localEulerAngles.x;
        var yRot = transform.localEulerAngles.y;
        var zRot = transform.localEulerAngles.z;

        transform.localRotation = Quaternion.Euler(PitchLock ? 0f : xRot, yRot, RollLock ? 0f :zRot);
    }
}
