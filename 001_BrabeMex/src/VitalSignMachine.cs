/*
 * Simulates a vital sign monitor that only runs while both the blood pressure cuff and the
 * temperature sensor are attached. Starting heart rate, SpO2 and blood pressure come from the
 * patient's health data, or from random values when there is no patient. Blood pressure and
 * temperature are then either shown from that data or generated a limited number of times.
 * Meanwhile the master client drifts heart rate and SpO2 every second and shares them over Photon.
 * The graph object shows while both attachments are present and hides once both are removed.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;
public class VitalSignMachine : MonoBehaviourPunCallbacks, IPunObservable
{
    [Header("Objects")]
    public PatientHealth patientHealth;
    public GameObject vitalMachineGraphPlotObject;
    public FastPlot vitalMachineGraphPlots;
    public TMP_Text HeartRateReading;
    public TMP_Text OxygenSaturationReading;
    public TMP_Text TemperatureReading;
    public TMP_Text BloodPressureReading;

    [Header("Variables")]
    private float _bodyTemperature;
    private int _diastolicPressure;
    private int _systolicPressure;
    /// <summary>
    /// Kept as floats so the small random steps accumulate. The text shows them rounded.
    /// </summary>
    private float _oxygenSaturation;
    private float _heartRate;
    private float _timer = 1f;
    private float fahrenheit;
    private int bloodPressureIteration;
    private bool hasBloodPressureCuffAttached;
    private bool hasTemperatureSensorAttached;
    private int temperatureIteration;

    void Awake()
    {

        // The graph stays hidden until both attachments are present.
        vitalMachineGraphPlotObject.SetActive(false);
        // With a patient, temperature is read later from the data as text; without one, it is
        // generated here and again by CalculateBodyTemperatureInCelsius.
        if (patientHealth != null)
        {
            _oxygenSaturation = patientHealth.data.OxygenSaturation;
            _heartRate = patientHealth.data.HeartRate;
            _systolicPressure = patientHealth.data.SystolicArterialPressure;
            _diastolicPressure = patientHealth.data.DiastolicArterialPressure;
        }
        else
        {
            _bodyTemperature = Random.Range(36f, 38f);
            _oxygenSaturation = Random.Range(95f, 100f);
            _heartRate = Random.Range(60f, 100f);

        }
    }

    // Update is called once per frame
    void Update()
    {
        // Both attachments are required. With only one attached, nothing updates and the graph
        // keeps its last state.
        if (hasBloodPressureCuffAttached && hasTemperatureSensorAttached)
        {

            if (patientHealth != null)
            {
                // A null temperature string shows as empty text.
                TemperatureReading.text = patientHealth.data.BodyTemperatureC ?? "";
                BloodPressureReading.text = $"{_systolicPressure}/{_diastolicPressure}";
            }
            else
            {
                CalculateBloodPressure();
                CalculateBodyTemperatureInCelsius();
            }

            // Only the master drifts the values. Other clients receive them through
            // OnPhotonSerializeView.
            if (PhotonNetwork.IsMasterClient)
            {
                _timer -= Time.deltaTime;

                if (_timer < 0)
                {
                    HeartRateSensor();
                    OxygenSaturationSensor();
                    _timer = 1f;
                }
            }
            vitalMachineGraphPlotObject.SetActive(true);
        }

        if (!hasBloodPressureCuffAttached && !hasTemperatureSensorAttached)
        {
            vitalMachineGraphPlotObject.SetActive(false);
        }
    }

    private void HeartRateSensor()
    {
        // The float Range includes both ends. For example, 72.4 shows as 72 and 72.6 as 73.
        _heartRate += UnityEngine.Random.Range(-1f, 1f);
        _heartRate = UnityEngine.Mathf.Clamp(_heartRate, 50f, 150f);
        HeartRateReading.text = Mathf.RoundToInt(_heartRate).ToString();
    }

    private void OxygenSaturationSensor()
    {
        // Half-size steps, clamped to 95–100 and shown rounded.
        _oxygenSaturation += UnityEngine.Random.Range(-0.5f, 0.5f);
        _oxygenSaturation = UnityEngine.Mathf.Clamp(_oxygenSaturation, 95f, 100f);
        OxygenSaturationReading.text = Mathf.RoundToInt(_oxygenSaturation).ToString();
    }




    private void CalculateBodyTemperatureInCelsius()
    {

        // Runs only while the counter is 0 or 1, so a value is generated on the first two
        // qualifying frames and the second one stays.
        if (temperatureIteration <= 1)
        {
            // The clamp turns any draw below 36.1 into 36.1 and any above 37.2 into 37.2.
            _bodyTemperature = Mathf.Clamp(Random.Range(35.5f, 38f), 36.1f, 37.2f);
            fahrenheit = (_bodyTemperature * 9 / 5) + 32;
            // The value is displayed in Fahrenheit. For example, 37.2 °C gives 98.96, which shows
            // as "99.0", and 36.1 °C shows as "97.0".
            TemperatureReading.text = fahrenheit.ToString("F1") ?? "";
            temperatureIteration++;
        }
    }

    private void CalculateBloodPressure()
    {
        // As with temperature, only the first two qualifying frames generate a reading.
        if (bloodPressureIteration <= 1)
        {
            // The base is 70 to 99. Systolic adds 10 to 19 and is clamped to 90–140. Diastolic
            // subtracts 10 to 19 and is clamped to 60–90. For example, base 80 with +15 and −12
            // shows "95/68", and base 70 + 10 is raised to 90.
            int definedRange1 = Random.Range(70, 100);
            _systolicPressure = Mathf.Clamp((definedRange1 + Random.Range(10, 20)), 90, 140);
            _diastolicPressure = Mathf.Clamp((definedRange1 - Random.Range(10, 20)), 60, 90);
            BloodPressureReading.text = $"{_systolicPressure}/{_diastolicPressure}";
            bloodPressureIteration++;
        }
    }

    public void ActivateVitalSignMachine(bool isAttached)
    {
        hasBloodPressureCuffAttached = isAttached;
        // A report line is added on every call, whether attaching or detaching.
        LabReport.Instance.AddWithTimeStamp("Student used the Vital Sign Machine\n");
    }

    public void ActivateTemperatureSensor(bool isAttached)
    {
        hasTemperatureSensorAttached = isAttached;
    }


    #region Photon

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The master sends heart rate, then SpO2, both as floats. Receivers must read them in that
        // order and cast them to float to match.
        if (stream.IsWriting && PhotonNetwork.IsMasterClient)
        {
            stream.SendNext(_heartRate);
            stream.SendNext(_oxygenSaturation);
        }
        else
        {
            _heartRate = (float)stream?.ReceiveNext();
            _oxygenSaturation = (float)stream?.ReceiveNext();
            HeartRateReading.text = Mathf.RoundToInt(_heartRate).ToString();
            OxygenSaturationReading.text = Mathf.RoundToInt(_oxygenSaturation).ToString();
        }
    }
    #endregion
}
