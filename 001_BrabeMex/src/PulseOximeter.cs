/*
 * Simulates pulse oximeter readings. Starting values come from the patient's health data, or are
 * random when no patient is set. While activated, the owning client nudges heart rate and SpO2 by
 * a random step every 0.5 s and shows them. Photon serialization sends the values from the owner
 * to other clients, which overwrite their copies and text.
 */
using UnityEngine;
using Photon.Pun;
using TMPro;


public class PulseOximeter : MonoBehaviourPunCallbacks, IPunObservable
{
    [Header("Objects")]
    public PatientHealth patientHealth;
    public TMP_Text HeartRateReading;
    public TMP_Text OxygenSaturationReading;
    public GameObject OximeterCanvasDataView;

    [Header("Variables")]
    private int _heartRate;
    private int _oxygenSaturation;
    private float _timer = 0.5f;
    private bool pulseOximeterActivated = false;

    // Start is called before the first frame update
    void Start()
    {

        if (patientHealth != null)
        {
            _heartRate = patientHealth.data.HeartRate;
            _oxygenSaturation = patientHealth.data.OxygenSaturation;
        }
        else
        {
            // The int ranges exclude the upper bound: heart rate 60 to 99, saturation 95 to 99.
            _heartRate = Random.Range(60, 100);
            _oxygenSaturation = Random.Range(95, 100);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (pulseOximeterActivated && photonView.IsMine)
        {
            _timer -= Time.deltaTime;

            if (_timer <= 0)
            {
                HeartRateSensor();
                OxygenSaturationSensor();
                // The timer is reset rather than reduced by 0.5, so any frame time past zero is
                // dropped.
                _timer = 0.5f;
            }
        }
    }

    private void HeartRateSensor()
    {
        // Range(-1, 2) yields -1, 0 or 1. After the clamp, a value of 150 that draws +1 stays 150.
        _heartRate += Random.Range(-1, 2);
        _heartRate = Mathf.Clamp(_heartRate, 50, 150);
        HeartRateReading.text = _heartRate.ToString();
    }

    private void OxygenSaturationSensor()
    {
        _oxygenSaturation += Random.Range(-1, 2);
        // Saturation stays between 95 and 100, so from 100 only a 0 or -1 step changes the
        // reading.
        _oxygenSaturation = Mathf.Clamp(_oxygenSaturation, 95, 100);
        OxygenSaturationReading.text = _oxygenSaturation.ToString();
    }

    public int GetSPO2Rate()
    {
        return _oxygenSaturation;
    }

    public int GetHeartRate()
    {
        return _heartRate;
    }

    public void ActivatePulseOximeter(bool isActivated)
    {

        pulseOximeterActivated = isActivated;
        // The report line is added on every call, including when isActivated is false.
        LabReport.Instance.AddWithTimeStamp("Student used the Pulse Oximeter\n");
    }



    #region Photon

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Values are sent as ints, heart rate first. The reading branch must receive them in the
        // same order and type.
        if (stream.IsWriting && photonView.IsMine)
        {
            stream?.SendNext(_heartRate);
            stream?.SendNext(_oxygenSaturation);
        }

        else
        {
            _heartRate = (int)stream?.ReceiveNext();
            _oxygenSaturation = (int)stream?.ReceiveNext();
            HeartRateReading.text = _heartRate.ToString();
            OxygenSaturationReading.text = _oxygenSaturation.ToString();
        }
    }
    #endregion
}
