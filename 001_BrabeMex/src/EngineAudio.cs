/*
 * Drives ignition and engine audio from either an analog key value or a snapped key, keeping a 0–1
 * IgnitionLevel that listeners follow through OnIgnitionChanged. Four coroutine fields
 * (ignitionBegin, ignitionReset, snappedKeyIgnitionRoutine, engineRoutine) each hold at most one
 * running routine. Each is set to null when stopped or finished, and the start methods check these
 * fields before launching another. EngineSound follows the level: it fades in while the level is
 * below 1, raises OnEngineStart on reaching 1, then shapes volume and pitch from DriveValue until
 * the level decays to 0. ShiftGear picks the volume and pitch ranges, and Start selects Drive
 * before any sound plays.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;
using SolreTix;

public class EngineAudio : MonoBehaviour
{
    private enum Status
    {
        Off,
        Drive,
        Reverse,
    };

    /// <summary>
    /// The old keyValue is compared with the new one before being stored, and at most one branch
    /// runs. With the default 0.75 and 0.1 thresholds, 0.5→0.8 starts ignition, 0.8→0.6 stops it,
    /// and 0.5→0.05 turns the engine off. However, 0.8→0.05 only calls StopIgnition, because the
    /// downward crossing is checked first.
    /// </summary>
    public float KeyValue
    {
        set
        {
            if (keyValue < ignitionThreshold && value >= ignitionThreshold)
            {
                StartIgnition();
            }
            else if (keyValue > ignitionThreshold && value <= ignitionThreshold)
            {
                StopIgnition();
            }
            else if (value <= killEngineThreshold)
            {
                TurnOffEngine();
            }

            keyValue = value;
        }
    }

    public UnityEvent OnEngineStart = new UnityEvent();
    public UnityEvent OnEngineStop = new UnityEvent();
    public UnityEvent OnIgnitionStart = new UnityEvent();
    public UnityEvent OnIgnitionEnd = new UnityEvent();
    public FloatEvent OnIgnitionChanged = new FloatEvent();

    /// <summary>
    /// Every assignment is broadcast, including the per-frame writes from the ignition coroutines.
    /// </summary>
    public float IgnitionLevel
    {
        get { return ignitionLevel; }
        private set
        {
            ignitionLevel = value;
            OnIgnitionChanged?.Invoke(value); // Broadcast
        }
    }

    [Range(0, 1)]
    public float ignitionThreshold = 0.75f;
    [Range(0, 1)]
    public float killEngineThreshold = 0.1f;
    [SerializeField]
    [Range(0, 1)]
    private float keyValue;

    [Header("Snapped Key Ignition")]
    [SerializeField]
    private float snappedKeyIgnitionTime = 1.25f;

    [SerializeField]
    private bool stopIgnitionAudioAfterKeyStart = true;

    [SerializeField]
    private bool restartEngineRoutineWhenKeyStarts = true;

    public AudioSource ignitionSource;
    public Coroutine ignitionBegin;
    public Coroutine ignitionReset;

    public AudioSource engineSource;
    public Coroutine engineRoutine;

    private Coroutine snappedKeyIgnitionRoutine;
    /// <summary>
    /// Pairs OnIgnitionStart with OnIgnitionEnd, so repeated begin or end calls raise each event
    /// only once.
    /// </summary>
    private bool ignitionEventActive = false;

    [Header("Ignition Engine Settings")]
    [Range(0, 1)]
    public float MaxEngineIgnitionVolume = 0.9f;

	[Range(0, 1)]
    public float DriveValue;

    [Header("Forward Engine Settings")]
    [Range(0, 1)]
    public float MaxEngineDriveVolume = 0.9f;
    [Range(0, 1)]
    public float MinEngineDriveVolume = 0.75f;
    [Range(0, 1)]
    public float MaxEngineDrivePitch = 1.0f;
    [Range(0, 1)]
    public float MinEngineDrivePitch = 0.75f;

    [Header("Reverse Engine Settings")]
    [Range(0, 1)]
    public float MaxEngineReverseVolume = 0.85f;
    [Range(0, 1)]
    public float MinEngineReverseVolume = 0.75f;
    [Range(0, 1)]
    public float MaxEngineReversePitch = 0.9f;
    [Range(0, 1)]
    public float MinEngineReversePitch = 0.75f;

    /// <summary>
    /// The active ranges read by EngineSound, overwritten by ShiftGear.
    /// </summary>
    public float MaxEngineVolume;
    public float MinEngineVolume;
    public float MaxEnginePitch;
    public float MinEnginePitch;
    private Status state;

    /// <summary>
    /// Per-second rates, multiplied by Time.deltaTime in the ignition coroutines.
    /// </summary>
    [SerializeField]
    private float ignitionRate = 5;
    [SerializeField]
    private float coolRate = 5;

    [SerializeField]
    [Range(0, 1)]
    private float ignitionLevel;

    [SerializeField]
    [Range(0, 1)]
    private float ignitionStrength;

    /// <summary>
    /// Set to true by EngineSound when the level first reaches 1, and back to false by
    /// TurnOffEngine.
    /// </summary>
    private bool engineOn;

    private void Ignite(float strength)
    {
        ignitionStrength = strength;
    }

    [Button("Ignition Key Turned On")]
    public void IgnitionKeyTurnedOn()
    {
        // Ignored while the engine runs or a snapped ignition is already ramping.
        if (engineOn) return;
        if (snappedKeyIgnitionRoutine != null) return;

        StartSnappedKeyIgnition();
    }

    [Button("Ignition Key Turned Off")]
    public void IgnitionKeyTurnedOff()
    {
        // Turning the key off mid-ramp cancels the ramp rather than running the normal engine
        // shutdown.
        if (snappedKeyIgnitionRoutine != null)
        {
            CancelSnappedKeyIgnition();
            
            return;
        }

        TurnOffEngine();
    }

    private void StartSnappedKeyIgnition()
    {
        StopAnalogIgnitionCoroutines();

        if (ignitionReset != null)
        {
            StopCoroutine(ignitionReset);
            ignitionReset = null;
        }

        // Restarting EngineSound sends it back to its fade-in loop, so the engine start is tied to
        // this ramp.
        if (restartEngineRoutineWhenKeyStarts && engineRoutine != null)
        {
            StopCoroutine(engineRoutine);
            engineRoutine = null;
        }

        if (engineRoutine == null)
        {
            engineRoutine = StartCoroutine(EngineSound());
        }

        snappedKeyIgnitionRoutine = StartCoroutine(SnappedKeyIgnitionRoutine());
    }

    private IEnumerator SnappedKeyIgnitionRoutine()
    {
        BeginIgnitionEvent();

        if (ignitionSource != null)
        {
            ignitionSource.Play();
        }

        // Linear ramp from the current level up to 1. For example, starting at 0.4 with a duration
        // of 1.25, progress after 0.625 s is 0.5, so the level is 0.7.
        float startLevel = IgnitionLevel;
        float timer = 0f;
        // The floor keeps timer / duration from dividing by zero.
        float duration = Mathf.Max(0.01f, snappedKeyIgnitionTime);

        while (timer < duration)
        {
            timer += Time.deltaTime;

            float progress = Mathf.Clamp01(timer / duration);
            IgnitionLevel = Mathf.Lerp(startLevel, 1f, progress);

            yield return null;
        }

        // Pins the level at exactly 1 so EngineSound leaves its fade-in loop and starts the
        // engine.
        IgnitionLevel = 1f;

        if (stopIgnitionAudioAfterKeyStart && ignitionSource != null)
        {
            ignitionSource.Stop();
        }

        EndIgnitionEvent();

        // Clearing the field lets the key start ignition again and stops TurnOffEngine treating
        // the next call as a cancellation.
        snappedKeyIgnitionRoutine = null;
    }

    private void CancelSnappedKeyIgnition()
    {
        if (snappedKeyIgnitionRoutine != null)
        {
            StopCoroutine(snappedKeyIgnitionRoutine);
            snappedKeyIgnitionRoutine = null;
        }

        if (ignitionSource != null)
        {
            ignitionSource.Stop();
        }

        EndIgnitionEvent();

        // Engine audio is stopped only if the ramp had not yet started the engine; ResetIgnition
        // then decays the level to 0.
        if (!engineOn)
        {
            if (engineRoutine != null)
            {
                StopCoroutine(engineRoutine);
                engineRoutine = null;
            }

            if (engineSource != null)
            {
                engineSource.Stop();
            }
        }

        ResetIgnition();
    }

    private void BeginIgnitionEvent()
    {
        if (ignitionEventActive) return;

        ignitionEventActive = true;
        OnIgnitionStart?.Invoke();
    }

    private void EndIgnitionEvent()
    {
        if (!ignitionEventActive) return;

        ignitionEventActive = false;
        OnIgnitionEnd?.Invoke();
    }

    private void StopAnalogIgnitionCoroutines()
    {
        if (ignitionBegin != null)
        {
            StopCoroutine(ignitionBegin);
            ignitionBegin = null;
        }

        if (ignitionReset != null)
        {
            StopCoroutine(ignitionReset);
            ignitionReset = null;
        }
    }

    private IEnumerator IgnitionBegin()
    {
        // Each pass cools the level by coolRate·dt, waits a frame, then adds
        // ignitionStrength·ignitionRate·dt, clamping to 0..1 after each step. The audio and
        // ignition event end once the level reaches 1.
        BeginIgnitionEvent();

        if (ignitionSource != null) ignitionSource.Play();

        while (IgnitionLevel < 1)
        {
            IgnitionLevel = Mathf.Clamp01(IgnitionLevel - coolRate * Time.deltaTime);

            yield return null;

            IgnitionLevel = Mathf.Clamp01(IgnitionLevel + ignitionStrength * ignitionRate * Time.deltaTime);
        }

        if (ignitionSource != null) ignitionSource.Stop();

        EndIgnitionEvent();

        ignitionBegin = null;
    }

    private IEnumerator IgnitionReset()
    {
        // Decays at coolRate per second; from 1 with the default rate of 5 this takes about 0.2 s.
        while (IgnitionLevel > 0)
        {
            IgnitionLevel = Mathf.Clamp01(IgnitionLevel - coolRate * Time.deltaTime);
            yield return null;
        }

        ignitionReset = null;
    }

    private IEnumerator EngineSound()
    {
        if (engineSource != null) engineSource.Play();

        // Fade-in phase: runs until the level reaches 1, with volume driven by IgnitionLevel.
        while (IgnitionLevel < 1)
        {
            if (engineSource != null)
            {
                engineSource.volume = MathExtensions.RemapNormal(IgnitionLevel, MaxEngineIgnitionVolume, 0);
                engineSource.pitch = MathExtensions.RemapNormal(DriveValue, MaxEngineIgnitionVolume, MinEnginePitch) * IgnitionLevel;
            }

            yield return null;
        }

        if (engineOn == false)
        {
            OnEngineStart?.Invoke();
            engineOn = true;
        }

        // Running phase: volume and pitch come from DriveValue within the gear's ranges, scaled by
        // the level, so a decaying level fades the engine out before the audio stops at 0.
        while (IgnitionLevel > 0)
        {
            if (engineSource != null)
            {
                engineSource.volume = MathExtensions.RemapNormal(DriveValue, MaxEngineVolume, MinEngineVolume) * IgnitionLevel;
                engineSource.pitch = MathExtensions.RemapNormal(DriveValue, MaxEnginePitch, MinEnginePitch) * IgnitionLevel;
            }

            yield return null;
        }

        if (engineSource != null) engineSource.Stop();

        // Cleared so HardStart and the start methods can launch a fresh EngineSound.
        engineRoutine = null;
    }

    [Button("StopIgnition")]
    public void StopIgnition()
    {
        if (ignitionSource != null) ignitionSource.Stop();

        EndIgnitionEvent();

        if (ignitionBegin != null)
        {
            StopCoroutine(ignitionBegin);
            ignitionBegin = null;
        }

        // Once the level has reached 1, it is left there and the engine keeps running; otherwise
        // the level decays.
        if (IgnitionLevel < 1)
        {
            ResetIgnition();
        }
    }

    [Button("StartIgnition")]
    public void StartIgnition()
    {
        // cancel snapped ignition if user manually starts ignition
        if (snappedKeyIgnitionRoutine != null)
        {
            StopCoroutine(snappedKeyIgnitionRoutine);
            snappedKeyIgnitionRoutine = null;
        }

        // EngineSound is always restarted, even when an ignitionBegin coroutine is already running
        // and the method returns early.
        if (engineRoutine != null)
        {
            StopCoroutine(engineRoutine);
            engineRoutine = null;
        }

        engineRoutine = StartCoroutine(EngineSound());

        if (ignitionBegin != null) return;

        if (ignitionReset != null)
        {
            StopCoroutine(ignitionReset);
            ignitionReset = null;
        }

        ignitionBegin = StartCoroutine(IgnitionBegin());
    }

    private void ResetIgnition()
    {
        // Replaces any running decay with a fresh one.
        if (ignitionReset != null)
        {
            StopCoroutine(ignitionReset);
            ignitionReset = null;
        }

        ignitionReset = StartCoroutine(IgnitionReset());
    }


    [Button("TurnOffEngine")]
    public void TurnOffEngine()
    {
        // While a snapped ramp runs, turning off means cancelling it, and the shutdown below is
        // skipped.
        if (snappedKeyIgnitionRoutine != null)
        {
            CancelSnappedKeyIgnition();
            return;
        }

        // OnEngineStop fires only on the transition from running to off.
        if (engineOn == true)
        {
            Debug.Log("EngineStop");
            OnEngineStop?.Invoke();
            engineOn = false;
        }

        if (ignitionSource != null)
        {
            ignitionSource.Stop();
        }

        EndIgnitionEvent();

        // Decay starts only if neither ignition coroutine is running. The level reaching 0 then
        // ends EngineSound and its audio.
        if (ignitionReset == null && ignitionBegin == null)
        {
            ignitionReset = StartCoroutine(IgnitionReset());
        }
    }

    public void ShiftGear(ForkliftMotherboard.Gear gear)
    {
        // Gears other than Drive and Reverse leave the current ranges unchanged.
        switch (gear)
        {
            case ForkliftMotherboard.Gear.Drive:
                MaxEnginePitch = MaxEngineDrivePitch;
                MinEnginePitch = MinEngineDrivePitch;
                MaxEngineVolume = MaxEngineDriveVolume;
                MinEngineVolume = MinEngineDriveVolume;
                break;
            case ForkliftMotherboard.Gear.Reverse:
                MaxEnginePitch = MaxEngineReversePitch;
                MinEnginePitch = MinEngineReversePitch;
                MaxEngineVolume = MaxEngineReverseVolume;
                MinEngineVolume = MinEngineReverseVolume;
                break;
        }
    }

    public void Start()
    {
        ShiftGear(ForkliftMotherboard.Gear.Drive);
    }

    public void SetDriveValue(float driveValue)
    {
        DriveValue = driveValue;
    }

    public void HardStart()
    {
        if (engineOn)
        {
            return;
        }

        if (ignitionReset != null)
        {
            StopCoroutine(ignitionReset);
            ignitionReset = null;
        }

        // Jumps straight to full ignition without the ignition sound or events. EngineSound then
        // skips its fade-in and raises OnEngineStart.
        IgnitionLevel = 1;

        if (engineRoutine == null)
        {
            engineRoutine = StartCoroutine(EngineSound());
        }
    }
}
