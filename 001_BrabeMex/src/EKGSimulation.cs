/*
 * Simulates a patient monitor's vital-sign readouts over Photon. Awake seeds heart rate, oxygen
 * saturation and the blood pressure range either from the patient's health data or from inspector
 * values. On the master client, Update then runs the three simulators every half second. Each one
 * nudges its value by a small random step, clamps it and writes it to its text field, and the
 * heart rate step also picks which rhythm graph object is shown. OnPhotonSerializeView carries the
 * three values from the master to the other clients, which only refresh the text fields from what
 * they receive.
 */
using System;
using UnityEngine;
using TMPro;
using Photon.Pun;
using Photon.Realtime;

public class EKGSimulation : MonoBehaviourPunCallbacks, IPunObservable
{
    [Header("Simulation Configuration")]
    [SerializeField] private bool ActivateIndividualSimulation = false;
    /// <summary>
    /// Used in place of patient data only when ActivateIndividualSimulation is on; in that case the
    /// blood pressure range keeps its inspector values.
    /// </summary>
    [SerializeField] private float CustomHeartRate = 0f;
    [SerializeField] private float CustomOxygenSaturation = 0f;

    [Header("Cached References")]
    public PatientHealth patientHealth;

    public TMP_Text ECGReading;
    public TMP_Text NIBP;
    public TMP_Text OxygenSaturation;

    /// <summary>
    /// Awake overwrites both bounds with the patient's data unless the individual simulation is on,
    /// and the NIBP reading is clamped between them on every tick.
    /// </summary>
    [Header("Non Invasive Blood Pressure Configuration")]
    [SerializeField] private float systolicPressure = 120f; //starting value for top number of blood pressure, will use patient data
    [SerializeField] private float diastolicPressure = 80f; //starting value for bottom number of blood pressure. will use patient data

    [Header("Heart Rythm Graphs")]
    [SerializeField] private GameObject NormalSinusRhythm;
    [SerializeField] private GameObject Bradycardia;
    [SerializeField] private GameObject VentricularFibrillation;
    [SerializeField] private GameObject VentricularTachycardia;
    [SerializeField] private GameObject AtrialFibrillation;
    [SerializeField] private GameObject AtrialFlutter;
    [SerializeField] private GameObject SupraventricularTachycardia;
    [SerializeField] private GameObject TorasdesDePointes;
    [SerializeField] private GameObject Asystole;

    [Header("Private Variables")]
    [SerializeField] private float _heartRate; //private variable for heartrate
    [SerializeField] private float _oxygenSaturation; //private variable for oxygen saturation

    private float currentBloodPressure; //current blood pressure reading, kept between diastolic and systolic pressure

    /// <summary>
    /// Seconds left until the next simulation tick; it counts down only on the master.
    /// </summary>
    private float _timer = 0.5f;

    private void Awake()
    {
        // Patient data is used only when a PatientHealth is assigned and the individual simulation
        // is off; with neither, the serialized values are used as they stand.
        if (patientHealth != null && !ActivateIndividualSimulation)
        {
            _heartRate = patientHealth.data.HeartRate;
            _oxygenSaturation = patientHealth.data.OxygenSaturation;
            systolicPressure = patientHealth.data.SystolicArterialPressure;
            diastolicPressure = patientHealth.data.DiastolicArterialPressure;
        }
        else if(ActivateIndividualSimulation)
        {
            _heartRate = CustomHeartRate;
            _oxygenSaturation = CustomOxygenSaturation;
        }

        // The float overload of Random.Range can return either bound, so the first reading may sit
        // exactly on the diastolic or systolic value.
        currentBloodPressure = UnityEngine.Random.Range(diastolicPressure, systolicPressure); //assigning current blood pressure to a number between diastolic and systolic pressure so the values aren't the same.
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Non-master clients never run the simulators; their values come only from
        // OnPhotonSerializeView.
        if (PhotonNetwork.IsMasterClient) //using master client as a way to define whos the authority in charge of the values.
        {
            _timer -= Time.deltaTime;

            // The timer is reset to a fixed 0.5 rather than topped up, so any overshoot from a
            // long frame is dropped and ticks land slightly later than every half second.
            if (_timer <= 0)
            {
                // HeartRateSimulator picks the rhythm using the oxygen saturation from the
                // previous tick, because OxygenSaturationSimulator runs after it.
                HeartRateSimulator();
                NonInvasiveBloodPressureSimulator();
                OxygenSaturationSimulator();
                _timer = 0.5f;
            }
        }
    }

    private void NonInvasiveBloodPressureSimulator()
    {
        // With a range of 80..120 and a reading of 118.8, a step of +0.8 gives 119.6, which the
        // clamp keeps; a further +0.9 would be clamped back to 120.
        currentBloodPressure += UnityEngine.Random.Range(-1f, 1f); //slight fluctiation so the numbers aren't the same when displaying, but within range.
        currentBloodPressure = Mathf.Clamp(currentBloodPressure, diastolicPressure, systolicPressure); //making sure values are within range. 

        // Rounded for display, so 119.6 shows as 120 while the stored value keeps its fraction for
        // the next step.
        NIBP.text = Mathf.RoundToInt(currentBloodPressure).ToString(); //converting to string so the textmesh can display it
    }

    private void HeartRateSimulator()
    {
        // A random walk of at most one beat per minute per tick, then kept between 30 and 400.
        _heartRate += UnityEngine.Random.Range(-1f, 1f);
        _heartRate = Mathf.Clamp(_heartRate, 30f, 400f);

        ECGReading.text = Mathf.RoundToInt(_heartRate).ToString();

        // Branches are tried in order on rounded values and the first match wins; if none matches,
        // the graph objects keep the state the last matching tick left. For example, a heart rate
        // of 59.6 rounds to 60 and, with saturation 97, selects the normal rhythm, while 59.4
        // rounds to 59 and selects bradycardia.
        if (Mathf.RoundToInt(_heartRate) >= 60 && Mathf.RoundToInt(_heartRate) <= 100 && Mathf.RoundToInt(_oxygenSaturation) >= 95 && Mathf.RoundToInt(_oxygenSaturation) <= 100) //normal sinus rythm/ not arhythmia. normal values for heart rate and oxygen saturation for this animation to play
        {
            NormalSinusRhythm?.SetActive(true);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }
        else if (Mathf.RoundToInt(_heartRate) < 60 && Mathf.RoundToInt(_oxygenSaturation) >= 95 && Mathf.RoundToInt(_oxygenSaturation) <= 100) //bradycardia
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(true);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }     
        else if (Mathf.RoundToInt(_heartRate) > 200 && Mathf.RoundToInt(_oxygenSaturation) >= 0 && Mathf.RoundToInt(_oxygenSaturation) <= 20)//v-fib
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(true);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }
        else if (Mathf.RoundToInt(_heartRate) > 100 && Mathf.RoundToInt(_heartRate) <= 250 && Mathf.RoundToInt(_oxygenSaturation) >= 90 && Mathf.RoundToInt(_oxygenSaturation) <= 100) //v-tach
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(true);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }
        else if (Mathf.RoundToInt(_heartRate) > 100 && Mathf.RoundToInt(_heartRate) <= 250 && Mathf.RoundToInt(_oxygenSaturation) >= 90 && Mathf.RoundToInt(_oxygenSaturation) <= 100)//a-fib
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(true);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }
        else if (Mathf.RoundToInt(_heartRate) >= 250 && Mathf.RoundToInt(_heartRate) <= 400 && Mathf.RoundToInt(_oxygenSaturation) >= 95 && Mathf.RoundToInt(_oxygenSaturation) <= 100)//a-flutter
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(true);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }
        else if (Mathf.RoundToInt(_heartRate) >= 150 && Mathf.RoundToInt(_heartRate) <= 250 && Mathf.RoundToInt(_oxygenSaturation) >= 95 && Mathf.RoundToInt(_oxygenSaturation) <= 100)//Torsades de Pointes
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(true);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(false);
        }
        else if (Mathf.RoundToInt(_heartRate) >= 140 && Mathf.RoundToInt(_heartRate) <= 180 && Mathf.RoundToInt(_oxygenSaturation) >= 95 && Mathf.RoundToInt(_oxygenSaturation) <= 100) //supraventricular tachycardia
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(true);
            Asystole?.SetActive(false);
        }
        else if(Mathf.RoundToInt(_heartRate) <= 0)//asystole
        {
            NormalSinusRhythm?.SetActive(false);
            Bradycardia?.SetActive(false);
            VentricularFibrillation?.SetActive(false);
            VentricularTachycardia?.SetActive(false);
            AtrialFibrillation?.SetActive(false);
            AtrialFlutter?.SetActive(false);
            TorasdesDePointes?.SetActive(false);
            SupraventricularTachycardia?.SetActive(false);
            Asystole?.SetActive(true);
        }

    }

    private void OxygenSaturationSimulator()
    {
        // Steps are at most half a percent, then clamped to 95..100 whatever the seeded value was,
        // so a starting value of 88 becomes 95 on the first tick.
        _oxygenSaturation += UnityEngine.Random.Range(-0.5f, 0.5f);
        _oxygenSaturation = Mathf.Clamp(_oxygenSaturation, 95, 100);

        OxygenSaturation.text = Mathf.RoundToInt(_oxygenSaturation).ToString();
    }

    /// <summary>
    /// Photon calls this for the observed view: the writing side sends the three values, and the
    /// reading side applies them and refreshes the text.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Writing also requires master, so a non-master that owns the view sends nothing.
        if(stream.IsWriting && PhotonNetwork.IsMasterClient)
        {
            // Sends heart rate, blood pressure, then saturation; the reading branch must take them
            // in this same order, and each ReceiveNext is cast back to float.
            stream?.SendNext(_heartRate);
            stream?.SendNext(currentBloodPressure);
            stream?.SendNext(_oxygenSaturation);
        }
        else if (stream.IsReading)
        {
            _heartRate = (float)stream?.ReceiveNext();
            currentBloodPressure = (float)stream.ReceiveNext();
            _oxygenSaturation = (float)stream?.ReceiveNext();

            // Receivers only refresh the three text fields; the rhythm graphs are switched only
            // inside HeartRateSimulator, which runs on the master.
            ECGReading.text = Mathf.RoundToInt(_heartRate).ToString();
            NIBP.text = Mathf.RoundToInt(currentBloodPressure).ToString();
            OxygenSaturation.text = Mathf.RoundToInt(_oxygenSaturation).ToString();
        }
    }
}
