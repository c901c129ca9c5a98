/*
 * Sets the scene's skybox and ambient lighting while any skybox swapper exists, and restores the
 * earlier settings when the last one is destroyed. The first swapper to wake since the last
 * restore saves the current render settings in static fields shared by all skybox swappers. Each
 * WhenAwake then installs a copy of its own skybox material and its ambient colors, and Update
 * turns the skybox to match ParentObject's yaw. An optional reflection probe is rendered again
 * after each change so that reflections follow the new sky.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CreatorSpace_SkyboxSwapper : AbstractSwapper
{
    [ColorUsage(true, true)]
    [SerializeField]
    private Color SkyColor = Color.white;

    [ColorUsage(true, true)]
    [SerializeField]
    private Color HorizonColor = Color.grey;

    [ColorUsage(true, true)]
    [SerializeField]
    private Color GroundColor = Color.black;

    [SerializeField]
    private Material Skybox;

    [SerializeField]
    private AmbientMode AmbientMode;

    [SerializeField]
    private MeshRenderer Preview;

    [SerializeField]
    private Texture PreviewTex;

    [SerializeField]
    private Transform ParentObject;

    private static readonly int RotationProperty = Shader.PropertyToID("_Rotation");

    [SerializeField]
    private ReflectionProbe RefProbe;

    /// <summary>
    /// These fields are static, so the settings saved by the first swapper survive later swappers
    /// replacing the sky; _originalSkybox also serves as the flag for whether settings have been
    /// saved.
    /// </summary>
    private static Material _originalSkybox;
    private static Color _originalSkyColor;
    private static Color _originalHorizonColor;
    private static Color _originalGroundColor;
    private static AmbientMode _originalMode;

    protected override void WhenLastDestroyed()
    {
        RenderSettings.skybox = _originalSkybox;
        RenderSettings.ambientSkyColor = _originalSkyColor;
        RenderSettings.ambientEquatorColor = _originalHorizonColor;
        RenderSettings.ambientGroundColor = _originalGroundColor;
        RenderSettings.ambientMode = _originalMode;
        // Cleared so that the next swapper to wake saves the settings current at that time.
        _originalSkybox = null;

        if (CreatorSpaceVFX.Instance)
            CreatorSpaceVFX.Instance.skyEffect.Play();
        if (CreatorSpaceSFX.Instance)
            CreatorSpaceSFX.Instance.skyEffect.Play();

        if (!RefProbe) return;

        QualitySettings.realtimeReflectionProbes = true;
        RefProbe.RenderProbe();
    }

    protected override void WhenAwake()
    {
        if (!ParentObject)
            ParentObject = transform;

        if (!_originalSkybox)
        {
            _originalSkybox = RenderSettings.skybox;
            _originalSkyColor = RenderSettings.ambientSkyColor;
            _originalHorizonColor = RenderSettings.ambientEquatorColor;
            _originalGroundColor = RenderSettings.ambientGroundColor;
            _originalMode = RenderSettings.ambientMode;
        }

        // A new Material copy is installed, so the rotation and tint changes made in Update and
        // ApplyColorData leave the Skybox asset untouched.
        RenderSettings.skybox = new Material(Skybox);
        RenderSettings.ambientSkyColor = SkyColor;
        RenderSettings.ambientEquatorColor = HorizonColor;
        RenderSettings.ambientGroundColor = GroundColor;
        RenderSettings.ambientMode = AmbientMode;

        if (RefProbe)
        {
            QualitySettings.realtimeReflectionProbes = true;
            RefProbe.RenderProbe();
        }

        Preview.material.mainTexture = PreviewTex;

        if (CreatorSpaceVFX.Instance)
            CreatorSpaceVFX.Instance.skyEffect.Play();
        if (CreatorSpaceSFX.Instance)
            CreatorSpaceSFX.Instance.skyEffect.Play();
    }

    protected override void Update()
    {
        base.Update();
        if (!Skybox)
        {
            return;
        }
        if (!ParentObject)
        {
            return;
        }
        if (!RenderSettings.skybox)
        {
            return;
        }
        if (RenderSettings.skybox.HasProperty(RotationProperty))
            RenderSettings.skybox.SetFloat(RotationProperty, ParentObject.rotation.eulerAngles.y);
    }

    public override void ApplyColorData(Color color)
    {
        if (!Skybox)
        {
            return;
        }
        if (!RenderSettings.skybox)
        {
            return;
        }
        if (RenderSettings.skybox.HasColor("_Tint"))
            RenderSettings.skybox.SetColor("_Tint", color);
        // Ambient sky, equator and ground all get the same color, which flattens the gradient set
        // in WhenAwake.
        RenderSettings.ambientSkyColor = color;
        RenderSettings.ambientEquatorColor = color;
        RenderSettings.ambientGroundColor = color;
    }

    protected override void WhenScaled(float scale)
    {
    }
}
