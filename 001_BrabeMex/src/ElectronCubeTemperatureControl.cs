/*
 * Runs a shared temperature dial for the electron cube across a Photon room. The up and down
 * buttons check the limits locally, log to LabReport and broadcast a telegram. Every client then
 * runs IncreaseTemperature or DecreaseTemperature, which step currentTempIndex and re-tween the
 * mercury column, the cube emission, the drone pitch and each electron's speed from that index.
 * Reaching index 0 turns on a superconducting state that pairs electrons under shared random rim
 * colors, and leaving it clears them. The master client sends its index to each player who joins,
 * and LazyRegister must bind the three telegram names before any of them can be handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using Photon.Realtime;

public class ElectronCubeTemperatureControl : VXRLCallbacksPun, ILazyTelegram
{
    [Header("Mercury")]
    [SerializeField] private GameObject mercuryObject;
    [SerializeField] private LeanTweenType mercuryScaleEase;
    /// <summary>
    /// Cached in Start; its current localScale.y is the base that every mercury tween adds its
    /// change to.
    /// </summary>
    private Transform mercuryTransform;

    [Header("Cube")]
    [SerializeField] private ElectronMovement[] electrons;
    private ElectronVisuals[] electronVisuals;
    [SerializeField] private MeshRenderer cubeMeshRenderer;
    [SerializeField] private LeanTweenType colorLerpEase;
    /// <summary>
    /// A per-instance copy made in InitializeCubeMat, so emission tweens change only this cube's
    /// material and not the material it was copied from.
    /// </summary>
    private Material cubeClonedMat;

    [Header("Emission Colors")]
    [SerializeField] private Color levelThreeHotColor;
    [SerializeField] private Color levelTwoHotColor;
    [SerializeField] private Color levelOneHotColor;
    [SerializeField] private Color levelOneColdColor;
    [SerializeField] private Color levelTwoColdColor;
    [SerializeField] private Color levelThreeColdColor;
    [SerializeField] private float scaleDuration = 0.3f;
    [SerializeField] private float colorLerpDuration = 0.3f;
    [SerializeField] private float superconductingLerpMultiplier = 3f;
    /// <summary>
    /// Multiplying by 0 also zeroes alpha, so this is (0,0,0,0); index 7 and any unmapped index
    /// tween the emission back to it.
    /// </summary>
    private Color blackEmissionColor = new Color(0, 0, 0, 1) * 0;

    [Header("UI")]
    [SerializeField] private Button increaseTemperatureButton;
    [SerializeField] private Button decreaseTemperatureButton;

    [Header("Audio")]
    [SerializeField] private AudioSource droneNoise;
    [SerializeField] private AudioSource heavenlyNoise;
    [SerializeField] private AudioSource buttonClickAudioSource;
    [SerializeField] private AudioSource buttonInvalidClickAudioSource;
    private float minDronePitch = 0.8f, maxDronePitch = 1.5f, superconductingPitch = 0.5f;

    /// <summary>
    /// Records whether Cooper pairs are currently assigned; comparing it with IsSuperconducting
    /// makes pairing and unpairing run only on a change of state.
    /// </summary>
    private bool isSuperconductingCached = false;

    /// <summary>
    /// Starts at 7, whose emission is black, and the button guards keep it in 0..MAXTEMPINDEX; the
    /// BufferTemp telegram moves late joiners off this default.
    /// </summary>
    private int currentTempIndex = 7;
    private const int MAXTEMPINDEX = 10;
    /// <summary>
    /// Change in mercury Y scale per index step; a jump of several steps scales this by the
    /// difference (see SetTempAtCurrentIndex).
    /// </summary>
    private const float SCALEAMOUNT = 0.20662f;
    private const int SUPERCONDUCTIVITY_THRESHOLD = 0;

    /// <summary>
    /// True while a mercury tween runs; the button handlers ignore presses until the tween's
    /// completion callback clears it, so steps cannot pile up mid-animation on this client.
    /// </summary>
    private bool isLerpingTemp = false;

    /// <summary>
    /// Editor buttons that call the local handlers directly, skipping both the limit checks and the
    /// network broadcast.
    /// </summary>
    [Button]
    private void UpTest()
    {
        IncreaseTemperature();
    }

    [Button]
    private void DownTest()
    {
        DecreaseTemperature();
    }

    /// <summary>
    /// With the threshold at 0, only index 0 counts as superconducting.
    /// </summary>
    private bool IsSuperconducting => currentTempIndex <= SUPERCONDUCTIVITY_THRESHOLD;

    private void Start()
    {
        // Presses go through the networked handlers, which broadcast to RpcTarget.All instead of
        // changing state here.
        increaseTemperatureButton.onClick.AddListener(IncreaseTemperatureNetworked);
        decreaseTemperatureButton.onClick.AddListener(DecreaseTemperatureNetworked);
        mercuryTransform = mercuryObject.transform;
        InitializeCubeMat();
        InitializeElectronVisuals();
    }

    private void InitializeCubeMat()
    {
        cubeClonedMat = new Material(cubeMeshRenderer.material);
        cubeMeshRenderer.material = cubeClonedMat;
        // The emission keyword has to be on for _EmissionColor to apply; starting from zero
        // emission matches the black color of the initial index 7.
        cubeClonedMat.EnableKeyword("_EMISSION");
        cubeClonedMat.SetColor("_EmissionColor", blackEmissionColor);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        // Only the master answers a join, and it sends its index to the new player alone so that
        // player's state catches up from the default of 7.
        if (PhotonNetwork.IsMasterClient)
            SetTempAtCurrentIndexNetworked(newPlayer, currentTempIndex);
    }

    private void InitializeElectronVisuals()
    {
        electronVisuals = new ElectronVisuals[electrons.Length];
        for (int i = 0; i < electrons.Length; i++)
        {
            electronVisuals[i] = electrons[i].GetComponent<ElectronVisuals>();
        }
    }

    private void IncreaseTemperatureNetworked()
    {
        // At the upper limit the invalid-click sound plays instead; this check comes before the
        // lerp check, so the sound plays even mid-animation.
        if (currentTempIndex == MAXTEMPINDEX)
        {
            buttonInvalidClickAudioSource.Play();
            return;
        }

        if (isLerpingTemp)
            return;

        // Here the click sound plays only for the player who pressed, whereas DecreaseTemperature
        // plays it inside the broadcast handler on every client.
        buttonClickAudioSource.Play();
        LabReport.Instance.AddWithTimeStamp("Increased superconductivity cube temperature.");
        photonView.SendTelegram("IncreaseTemperature", RpcTarget.All);
    }

    private void IncreaseTemperature()
    {
        // Runs on every client when the telegram arrives; each effect method below reads the
        // already incremented index.
        currentTempIndex++;
        LerpMercuryScaleY(SCALEAMOUNT);
        SetCubeEmissionColorBasedOnTemp();
        SetAudioPitchBasedOnTemp();
        SetElectronSpeed();
        CheckSuperconductivityState();
    }

    private void DecreaseTemperatureNetworked()
    {
        if (currentTempIndex == 0)
        {
            buttonInvalidClickAudioSource.Play();
            return;
        }
        
        if (isLerpingTemp)
            return;

        LabReport.Instance.AddWithTimeStamp("Decreased superconductivity cube temperature.");
        photonView.SendTelegram("DecreaseTemperature", RpcTarget.All);
    }

    private void DecreaseTemperature()
    {
        buttonClickAudioSource.Play();
        currentTempIndex--;
        LerpMercuryScaleY(-SCALEAMOUNT);
        SetCubeEmissionColorBasedOnTemp();
        SetAudioPitchBasedOnTemp();
        SetElectronSpeed();
        CheckSuperconductivityState();
    }

    private void LerpMercuryScaleY(float incomingTempChange)
    {
        // The target is relative to the scale at the moment of the call, so if a tween is still
        // running the new step is added to its partial value.
        float actualTempChange = mercuryTransform.localScale.y + incomingTempChange;
        isLerpingTemp = true;

        LeanTween.scaleY(mercuryObject, actualTempChange, scaleDuration)
            .setEase(mercuryScaleEase)
            .setOnComplete(() => {isLerpingTemp = false;});
    }

    /// <summary>
    /// Maps the index to emission: 0 is dim green, 1-2, 3-4 and 5-6 are the cold levels from
    /// coldest to mildest, 7 is black, and 8-9 and 10 are the hot levels; any other index falls
    /// back to black.
    /// </summary>
    private Color GetCubeEmissionColorBasedOnTemp()
    {
        if (currentTempIndex == 0) return Color.green * 0.3f;
        switch (currentTempIndex)
        {
            case 1:
            case 2:
                return levelThreeColdColor * 1.2f;
            case 3:
            case 4:
                return levelTwoColdColor * 1f;
            case 5:
            case 6:
                return levelOneColdColor * 1f;
            case 7: return blackEmissionColor;
            case 8:
            case 9:
                return levelOneHotColor * 1f;
            case MAXTEMPINDEX:
                return levelThreeHotColor * 1f;
            default:
                return blackEmissionColor;
        }
    }

    private void SetCubeEmissionColorBasedOnTemp()
    {
        Color targetColor = GetCubeEmissionColorBasedOnTemp();
        // Starting from the material's current color lets a new tween continue from wherever an
        // interrupted one stopped.
        Color startColor = cubeClonedMat.GetColor("_EmissionColor");
        // Transitions that end at index 0 run superconductingLerpMultiplier times longer, e.g. 0.3
        // * 3 = 0.9 s with the defaults.
        float t = IsSuperconducting ? colorLerpDuration * superconductingLerpMultiplier : colorLerpDuration;

        LeanTween.value(gameObject, 0f, 1f, t)
            .setOnUpdate((float t) =>
            {
                cubeClonedMat.SetColor("_EmissionColor", Color.Lerp(startColor, targetColor, t));
            }).setEase(colorLerpEase);
    }

    private void SetAudioPitchBasedOnTemp()
    {
        float t = IsSuperconducting ? colorLerpDuration * superconductingLerpMultiplier : colorLerpDuration;

        // In the superconducting state the drone loop is swapped for the heavenly loop and pitch
        // is left alone; at other indices the drone restarts if needed and its pitch is tweened.
        if (IsSuperconducting)
        {
            if (droneNoise.isPlaying)
                droneNoise.Stop();

            if (!heavenlyNoise.isPlaying)
                heavenlyNoise.Play();
        }
        else
        {
            if (!droneNoise.isPlaying) droneNoise.Play();
            if (heavenlyNoise.isPlaying) heavenlyNoise.Stop();

            // Example: index 5 gives Lerp(0.8, 1.5, 0.5) = 1.15.
            float targetPitch = Mathf.Lerp(minDronePitch, maxDronePitch, currentTempIndex / (float)MAXTEMPINDEX);
            float startPitch = droneNoise.pitch;

            LeanTween.value(gameObject, startPitch, targetPitch, t)
                .setOnUpdate((float newPitch) =>
                {
                    droneNoise.pitch = newPitch;
                }).setEase(colorLerpEase);
        }
    }

    private void SetElectronSpeed()
    {
        float minSpeed = 0.08f, maxSpeed = 1.0f;
        float superconductingSpeed = 1.2f;
        float t = IsSuperconducting ? colorLerpDuration * superconductingLerpMultiplier : colorLerpDuration;
        // Above 0 the speed scales linearly, e.g. index 5 gives 0.08 + 0.92 * 0.5 = 0.54; at 0 the
        // electrons jump to 1.2, faster than at the hottest index.
        float targetSpeed = IsSuperconducting ? superconductingSpeed : Mathf.Lerp(minSpeed, maxSpeed, currentTempIndex / (float)MAXTEMPINDEX);

        foreach (var electron in electrons)
        {
            // Each electron gets its own tween, which starts from that electron's current speed.
            LeanTween.value(gameObject, electron.ActualSpeed, targetSpeed, t)
                .setOnUpdate((float newSpeed) =>
                {
                    electron.ActualSpeed = newSpeed;
                }).setEase(colorLerpEase);
        }
    }

    private void CheckSuperconductivityState()
    {
        if (IsSuperconducting && !isSuperconductingCached)
            AssignCooperPairs();
        else if (!IsSuperconducting && isSuperconductingCached)
            RemoveCooperPairs();
    }

    private void AssignCooperPairs()
    {
        // All electrons are blacked out and their per-frame visual updates are stopped, so
        // ElectronVisuals does not paint over the black _BaseColor.
        foreach (var visual in electronVisuals)
        {
            SetElectronBaseColor(visual, Color.black);
            visual.enableVisualEffects = false;
        }

        List<ElectronMovement> candidates = new List<ElectronMovement>(electrons);
        // Integer division: with 7 electrons three pairs form, and the leftover electron keeps its
        // current rim color.
        int pairsToCreate = electrons.Length / 2;
        Color[] pairColors = GenerateRandomColors(pairsToCreate);

        for (int i = 0; i < pairsToCreate; i++)
        {
            if (candidates.Count < 2) break;

            // Random.Range with ints excludes the upper bound, so the index is in range; removing
            // each pick before drawing the next keeps e1 and e2 distinct.
            var e1 = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            candidates.Remove(e1);
            var e2 = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            candidates.Remove(e2);

            AssignRimColor(e1, pairColors[i]);
            AssignRimColor(e2, pairColors[i]);
        }

        isSuperconductingCached = true;
    }

    private void RemoveCooperPairs()
    {
        foreach (var visual in electronVisuals)
        {
            // Base color is reset to black, but the re-enabled effects let the next
            // ElectronVisuals update paint over it.
            SetElectronBaseColor(visual, Color.black);
            visual.enableVisualEffects = true;
        }

        foreach (var e in electrons)
        {
            // Every rim goes back to black, paired or not.
            AssignRimColor(e, Color.black);
        }

        isSuperconductingCached = false;
    }

    private Color[] GenerateRandomColors(int count)
    {
        Color[] pairColors = new Color[count];
        for (int i = 0; i < count; i++)
            pairColors[i] = UnityEngine.Random.ColorHSV();
        return pairColors;
    }

    private void AssignRimColor(ElectronMovement electron, Color rimColor)
    {
        // Reading the existing block first keeps other per-renderer properties, such as
        // _BaseColor, when only _RimColor changes.
        var propBlock = new MaterialPropertyBlock();
        electron.GetComponent<Renderer>().GetPropertyBlock(propBlock);
        propBlock.SetColor("_RimColor", rimColor);
        electron.GetComponent<Renderer>().SetPropertyBlock(propBlock);
    }

    private void SetElectronBaseColor(ElectronVisuals visual, Color baseColor)
    {
        var renderer = visual.GetComponent<Renderer>();
        // Electrons without a Renderer are skipped.
        if (renderer == null) return;

        var propBlock = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(propBlock);
        propBlock.SetColor("_BaseColor", baseColor);
        renderer.SetPropertyBlock(propBlock);
    }

    public void SetMuteAudio(bool muted)
    {
        // Mutes only the two ambient loops, not the button click sounds.
        droneNoise.mute = heavenlyNoise.mute = muted;
    }

    private void SetTempAtCurrentIndexNetworked(Player player, int index)
    {
        photonView.SendTelegram("BufferTemp", player, index);
    }

    private void SetTempAtCurrentIndex(int index)
    {
        // Moves the mercury by the whole difference before the index is updated, e.g. going from 7
        // to 3 changes the scale by 0.20662 * -4 = -0.82648.
        LerpMercuryScaleY(SCALEAMOUNT * (index - currentTempIndex));
        currentTempIndex = index;
        SetCubeEmissionColorBasedOnTemp();
        SetAudioPitchBasedOnTemp();
        SetElectronSpeed();
        CheckSuperconductivityState();
    }

    public void LazyRegister()
    {
        // Binds each telegram name the networked methods send to its local handler; BufferTemp
        // passes the index as its int argument.
        Telegram.Register("IncreaseTemperature", photonView, IncreaseTemperature);
        Telegram.Register("DecreaseTemperature", photonView, DecreaseTemperature);
        Telegram.Register("BufferTemp", photonView, new System.Action<int>(SetTempAtCurrentIndex));
    }
}
