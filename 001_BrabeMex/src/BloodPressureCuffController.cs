/*
 * Simulates a blood pressure reading taken with a cuff, pump and stethoscope. While the cuff is
 * attached and the pump is held, Update lets the owner raise or lower the pressure, turns the
 * gauge and times each squeeze; other clients receive the pressure through the photon stream. A
 * heartbeat clip is armed once pressure reaches maxPressure and plays between the patient's
 * systolic and diastolic values, audible only when both stethoscope parts are connected.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class BloodPressureCuffController : MonoBehaviourPun, IPunObservable
{
    [Header("Variables")]
    public float maxRotationAngle = 180f;
    public float maxPressure = 180f;
    public float diastolicPressure = 80f;
    public float systolicPressure = 120f;
    public float pumpRate = 10f;
    public float releaseRate = 5f;

    public float squeezeTimeLimit = 1f;
    public float totalTimeLimit = 1f;

    [Header("Objects")]
    public Transform gauge;
    public PatientHealth patientHealth;
    public AudioSource patientAudioSource;
    public AudioClip heartBeatAudioClip;
    public GrabbableNetworkController pumpGrabbableNetworkController;
    public TMP_Text pressureRateReading;


    private bool _isMeasuring = false;
    private bool _isPumping = false;
    private float _bloodPressure = 0f;
    private float _targetBloodPressure = 0f;
    private bool _isCuffActivated = false;
    private bool _hasPumpBeenGrabbed = false;
    private bool _canPlayAudio = false;
    private bool _stopPlayingWhenCuffIsDisconnected = false;
    private bool _isStethoscopeChestpieceConnected = false;
    private bool _isStethoscopeEarpieceConnected = false;

    private void Awake()
    {
        // The clip loops so it keeps sounding through the whole systolic to diastolic window until
        // Update stops it.
        if (patientAudioSource != null)
        {
            patientAudioSource.clip = heartBeatAudioClip;
            patientAudioSource.loop = true;
        }

        if(patientHealth != null)
        {
            diastolicPressure = patientHealth.data.DiastolicArterialPressure;
            systolicPressure = patientHealth.data.SystolicArterialPressure;
        }
    }

    private void Update()
    {
        if (_isCuffActivated && pumpGrabbableNetworkController.IsHeldNetworked)
        {
            _stopPlayingWhenCuffIsDisconnected = false;

            if (_isMeasuring)
            {
                SimulateBloodPressure();
                RotateGauge();

                // Each squeeze raises pressure for at most squeezeTimeLimit seconds; then pumping
                // stops and the timer is refilled from totalTimeLimit.
                squeezeTimeLimit -= Time.deltaTime;

                if(squeezeTimeLimit <= 0)
                {
                    _isPumping = false;
                    squeezeTimeLimit = totalTimeLimit;
                }
            }
        }
        else
        {
            _stopPlayingWhenCuffIsDisconnected = true;
            // Detaching the cuff or letting go of the pump silences the heartbeat immediately.
            patientAudioSource.Stop();
        }

        if(_bloodPressure >= maxPressure)
        {
            _canPlayAudio = true;
        }

        // Example with maxPressure 180, systolic 120 and diastolic 80: pumping to 180 arms the
        // audio, releasing at 5 per second starts the heartbeat at 120 and stops it at 80 about 8
        // seconds later.
        if(!patientAudioSource.isPlaying && _canPlayAudio && !_stopPlayingWhenCuffIsDisconnected && _bloodPressure <= systolicPressure)
        {
            patientAudioSource.Play();
        }
        else if(patientAudioSource.isPlaying && _canPlayAudio && !_stopPlayingWhenCuffIsDisconnected && _bloodPressure <= diastolicPressure)
        {
            patientAudioSource.Stop();
            _canPlayAudio = false;
        }

        if(_isStethoscopeChestpieceConnected && _isStethoscopeEarpieceConnected)
        {
            patientAudioSource.enabled = true;
        }
        else
        {
            patientAudioSource.enabled = false;
        }
    }

    private void StartMeasurement()
    {
        _isMeasuring = true;
    }

    private void SimulateBloodPressure()
    {
        // Direction follows _isPumping, not the target; the target only gates the step, and once
        // pressure comes within 0.1 of it the owner draws a new one. The initial pressure and
        // target of 0 make the first call draw one.
        if (Mathf.Abs(_bloodPressure - _targetBloodPressure) > 0.1f)
        {
            if (_isPumping)
            {
                if (photonView.IsMine)
                {
                    _bloodPressure += pumpRate * Time.deltaTime;
                }
            }
            else
            {
                if (photonView.IsMine)
                {
                    _bloodPressure -= releaseRate * Time.deltaTime;
                }
            }

            // Clamped on every client, so the pressure never falls below diastolic; a starting
            // value of 0 jumps to diastolic on the first step.
            _bloodPressure = Mathf.Clamp(_bloodPressure, diastolicPressure, maxPressure);
        }
        else
        {
            if (photonView.IsMine)
            {
                _targetBloodPressure = Random.Range(diastolicPressure, maxPressure);
            }
        }
    }

    private void RotateGauge()
    {
        // Mathf.Lerp clamps its factor to 0..1; e.g. 130 with diastolic 80 and maxPressure 180
        // gives 50 / 100 = 0.5, so the needle turns 90 degrees.
        float rotationAngle = Mathf.Lerp(
            0,
            maxRotationAngle,
            (_bloodPressure - diastolicPressure) / (maxPressure - diastolicPressure)
        );

        gauge.localRotation = Quaternion.Euler(0, 0, rotationAngle);
        pressureRateReading.text = _bloodPressure.ToString("F1");
    }

    public void ResetBP()
    {
        diastolicPressure = patientHealth.data.DiastolicArterialPressure;
        systolicPressure = patientHealth.data.SystolicArterialPressure;
    }

    public void StopPumping()
    {
        _isPumping = false;
    }

    public void StartPumping()
    {
        _isPumping = true;
        // Nothing in this class clears _isMeasuring, so after the first squeeze the simulation
        // runs whenever the cuff is on and the pump is held.
        StartMeasurement();
    }

    public void ActivateBloodPressureCuff(bool isAttached)
    {
        _isCuffActivated = isAttached;
        LabReport.Instance.AddWithTimeStamp("Student used the Blood Pressure Cuff" + "\n");
    }

    public void ActivateBloodPressurePump(bool isGrabbed)
    {
        _hasPumpBeenGrabbed = isGrabbed;
    }

    public void ConnectStethoscopeEarpiece(bool isConnected)
    {
        _isStethoscopeEarpieceConnected = isConnected;
    }

    public void ConnectStethoscopeChestpiece(bool isConnected)
    {
        _isStethoscopeChestpieceConnected = isConnected;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream?.SendNext(_bloodPressure);
            stream?.SendNext(_targetBloodPressure);
        }
        else
        {
            // Received in the order sent above; the gauge itself turns only in Update.
            _bloodPressure = ((float?)stream?.ReceiveNext()).GetValueOrDefault();
            _targetBloodPressure = ((float?)stream?.ReceiveNext()).GetValueOrDefault();
            pressureRateReading.text = _bloodPressure.ToString("F1");
        }
    }
}
