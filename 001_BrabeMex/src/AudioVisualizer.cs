using UnityEngine;
using UnityEngine.Audio;
using BrabeMex.Startup;

/// <summary>
/// Each frame, turns the source's spectrum into bar heights and renders them through
/// visualizerShader into targetTexture, with _Progress splitting played from unplayed colour.
/// </summary>
public class AudioVisualizer : MonoBehaviour
{
    public AudioSource audioSource;
    public double Duration { get; private set; }
    /// <summary>
    /// Created on first access at 512x512 half float and kept at that size.
    /// </summary>
    public RenderTexture targetTexture
    {
        get
        {
            if (_rt == null)
            {
                _rt = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGBHalf)
                {
                    filterMode = FilterMode.Trilinear,
                    anisoLevel = 8,
                    mipMapBias = -0.5f
                };
                _rt.Create();
            }
            return _rt;
        }
    }
    public Shader visualizerShader;
    [Header("Scaling")] public float baseMultiplier = 1f;
    public Vector2 leftRightMultiplier = new Vector2(1, 1); // Allows for different multipliers on left and right
    public Vector2 minMaxHeight = new Vector2(0.02f, 2.0f);
    /// <summary>
    /// numberOfBars and spectrumSize are read once in Start; later changes do not resize the
    /// arrays. GetSpectrumData needs spectrumSize to be a power of two from 64 to 8192.
    /// </summary>
    public int numberOfBars = 64;
    public float power = 4f;
    [Header("FFT Settings")] public FFTWindow fftWindow = FFTWindow.BlackmanHarris;
    public int spectrumSize = 512;

    // Mute/Unmute by switching the output mixer group
    public bool Mute
    {
        get => _isMuted;
        set
        {
            _isMuted = value;
            // Mutes by rerouting the mixer group; the source keeps playing.
            audioSource.outputAudioMixerGroup = value ? muteGroup : normalGroup;
        }
    }
    /// <summary>
    /// Without a VXRLAudioManager, the normal group is returned uncached, so a manager that appears
    /// later is still picked up.
    /// </summary>
    private AudioMixerGroup muteGroup
    {
        get
        {
            if (_muteGroup != null)
            {
                return _muteGroup;
            }
            if (!VXRLAudioManager.Instance)
            {
                return normalGroup;
            }
            _muteGroup = VXRLAudioManager.Instance.muteGroup;
            return _muteGroup;
        }
    }

    [SerializeField]
    private AudioMixerGroup normalGroup;

    [Header("MaterialSettings")]
    public Color unplayedColor = Color.gray;
    public Color playedColor = Color.green;

    private float[] spectrumData;
    private Texture2D spectrumTexture;
    private Color[] textureColors;
    private Material visualizerMaterialInstance;
    
    private bool appliedNullState;
    
    private RenderTexture _rt;
    private bool _isMuted;
    private AudioMixerGroup _muteGroup = null;
    
    void Start()
    {
        spectrumData = new float[spectrumSize];
        // One texel per bar in a single row; only the red channel holds the height.
        spectrumTexture = new Texture2D(numberOfBars, 1, TextureFormat.RHalf, false);
        spectrumTexture.wrapMode = TextureWrapMode.Clamp;
        textureColors = new Color[numberOfBars];

        visualizerMaterialInstance = new Material(visualizerShader);
        visualizerMaterialInstance.SetColor("_UnplayedColor", unplayedColor);
        visualizerMaterialInstance.SetColor("_PlayedColor", playedColor);

    }

    public void SetAudioClip(AudioClip audioClip, double duration)
    {
        // The outgoing clip is destroyed, so clips passed here must belong to this visualizer
        // alone.
        if (audioSource.clip)
        {
            DestroyImmediate(audioSource.clip);
        }
        audioSource.clip = audioClip;
        this.Duration = duration;
    }

    void Update()
    {
        if (audioSource && audioSource.clip)
        {
            appliedNullState = false;
            // Get spectrum data
            audioSource.GetSpectrumData(spectrumData, 0, fftWindow);

            // Calculate the number of samples per bar
            int samplesPerBar = Mathf.Max(1, spectrumSize / numberOfBars);

            // Fraction played, e.g. 30 s of 120 s gives 0.25. It is 0 while Duration is 0.
            float progress = Duration != 0 ? audioSource.time / (float)Duration : 0;

            for (int i = 0; i < numberOfBars; i++)
            {
                // Calculate the start and end index for the current bar
                int startSample = i * samplesPerBar;
                // With the defaults, 512 samples over 64 bars gives 8 samples per bar. The Max
                // above keeps at least 1 when bars outnumber samples.
                int endSample = Mathf.Min(startSample + samplesPerBar, spectrumSize);

                // Average the spectrum data for this bar
                float barValue = AverageRange(startSample, endSample);

                // Calculate the power scaling
                float t = (float)i / (numberOfBars - 1);
                // t runs 0 to 1 across the bars. With power 4, t = 0.5 gives 1 - 0.5^4 = 0.9375,
                // so the right-hand multiplier dominates all but the leftmost bars.
                float customPower = 1f - Mathf.Pow(1f - t, power);

                // Adjust scaling for left and right side depending on the number of bars
                float effectiveMultiplier = Mathf.Lerp(baseMultiplier * leftRightMultiplier.x, baseMultiplier * leftRightMultiplier.y, customPower);

                // Apply customPower scaling and clamp the value within the range
                float finalBarValue = Mathf.Clamp(barValue * effectiveMultiplier, minMaxHeight.x, minMaxHeight.y);

                // Store in red channel
                textureColors[i] = new Color(finalBarValue, 0, 0, 1);
            }
            ApplyToTexture(progress);
        }
        else if(!appliedNullState)
        {
            // Silence is drawn once as flat bars at minimum height, not every frame. The flag
            // clears as soon as a clip is present again.
            appliedNullState = true;
            for (int i = 0; i < numberOfBars; i++)
            {
                textureColors[i] = new Color(minMaxHeight.x, 0, 0, 1);
            }
            ApplyToTexture(0);
        }
    }

    void ApplyToTexture(float progress)
    {
        // Apply to texture
        spectrumTexture.SetPixels(textureColors);
        spectrumTexture.Apply();

        // Set the spectrum texture in the shader
        visualizerMaterialInstance.SetTexture("_SpectrumTex", spectrumTexture);

        visualizerMaterialInstance.SetFloat("_Progress", progress);

        // Clear RenderTexture
        RenderTexture.active = targetTexture; // Ensure the correct RenderTexture is active
        // GL.Clear acts on the active target, so targetTexture must be active first and is
        // released afterwards.
        GL.Clear(true, true, Color.clear);    // Clear the RenderTexture with a transparent color
        RenderTexture.active = null;          // Reset active RenderTexture

        // Render to RenderTexture
        Graphics.Blit(Texture2D.whiteTexture, targetTexture, visualizerMaterialInstance);
    }

    // Function to average values from a certain range
    float AverageRange(int start, int end)
    {
        // Keeps at least one sample per range: start stays inside the array and end is at least
        // start + 1. Bars past the spectrum's end average the last sample.
        start = Mathf.Clamp(start, 0, spectrumData.Length - 1);
        end = Mathf.Clamp(end, start + 1, spectrumData.Length);

        float sum = 0f;
        int count = end - start;

        for (int i = start; i < end; i++)
        {
            sum += spectrumData[i];
        }

        return count > 0 ? sum / count : 0f;
    }
}
