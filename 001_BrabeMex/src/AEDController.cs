/*
 * Simulates a defibrillator whose rhythm display follows a drifting heart rate. ActivateCoroutine
 * runs the analyzer, which resets the heart rate range, shows a suggested energy after the delay
 * and then allows shocking. While both paddles are on, Update steps the rate on the owner and maps
 * it to the rhythm display on every client. Each run of RPC_ProvideShock counts down a shock; the
 * last one narrows the range toward the patient's rate and marks the patient stable.
 */
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;

/// <summary>
/// Defibrillator simulation. The photon view owner steps the heart rate, picks the suggested energy
/// and rolls the shock count. These values reach the other clients through
/// OnPhotonSerializeView.
/// </summary>
public class AEDController : MonoBehaviourPunCallbacks, IPunObservable, ILazyTelegram
{
    [Header("Variables")]
    float HeartRateConstant;
    /// <summary>
    /// Working range for HeartRateSensor's clamp; Awake and the analyzer overwrite both ends with
    /// the update values, and the last shock replaces them with the patient's rate and 80.
    /// </summary>
    float minimumHeartRate = 50f;
    float maximumHeartRate = 300f;
    public float updateMinimumHeartRate = 250f;
    public float updateMaximumHeartRate = 300f;
    public float updateHeartRateConstant = 250f;
    public float minimumEnergyOutput = 2f;
    public float maximumEnergyOutput = 300f;
    public float defaultEnergyOutput = 70f;
    public float delay = 20f;
    /// <summary>
    /// Candidate energies for the suggested shock; the analyzer picks one entry at random by index.
    /// It holds the same values as the dial's valuesArray.
    /// </summary>
    public float[] energyOutputRange = new float[] { 2f, 3f, 5f, 7f, 10f, 20f, 30f, 50f, 70f, 100f, 150f, 200f, 300f, 360f };

    [Header("Text Components")]
    public TMP_Text[] HeartRateReading;
    public TMP_Text[] HeartConditionText;
    public TMP_Text[] AEDMachineStatus;
    public TMP_Text[] ShockCounterText;
    public TMP_Text[] EnergyOutputText;

    [Header("Object References")]
    public PatientHealth patientHealth;
    public GameObject[] VentricularTachycardia;
    public GameObject[] NormalSinusRhythm;

    public bool isLeftPaddleActivated = false;
    public bool isRightPaddleActivated = false;
    public bool canProvideShock = false;
    public bool patientIsStable = false;

    private float _timer = 0.5f;
    private float _currentEnergyLevels;
    private float _currentHeartRate;
    private int maxShockCount;
    private float suggestedEnergyJoules;

    [ContextMenu("Initiate Analyzer")]
    public void ActivateCoroutine()
    {
        patientIsStable = false;
        StartCoroutine(HeartConditionAnalyzer());
    }

    private void Awake()
    {
        // Starts the working heart rate range at the update values, 250 to 300 by default, so the
        // first reading is clamped into the tachycardia band.
        HeartRateConstant = updateHeartRateConstant;
        maximumHeartRate = updateMaximumHeartRate;
        minimumHeartRate = updateMinimumHeartRate;
    }

    private void Update()
    {
        if (isLeftPaddleActivated && isRightPaddleActivated)
        {
            if (photonView.IsMine)
            {
                // The heart rate is stepped only on the owner, every 0.5 s. Other clients
                // receive _currentHeartRate from the stream.
                _timer -= Time.deltaTime;

                if (_timer <= 0f)
                {
                    HeartRateSensor();
                    _timer = 0.5f;
                }
            }

            // Runs every frame on all clients, so a received heart rate changes the rhythm display
            // even where HeartRateSensor does not run.
            HeartConditionMapper(_currentHeartRate);

            if (_currentHeartRate <= 80f && patientIsStable)
            {
                foreach (var text in AEDMachineStatus)
                {
                    text.text = "Patient is in stable condition";
                }
            }
        }
    }

    public void RPC_ProvideShock()
    {
        if (isLeftPaddleActivated && isRightPaddleActivated && canProvideShock)
        {
            // Example: with 2 shocks rolled, the first shock takes the else branch and leaves 1
            // with shocking still allowed; the second enters here, lowers the range to between the
            // patient's rate and 80, drops the count to 0 and marks the patient stable, which lets
            // the stable message in Update appear.
            if (maxShockCount <= 1)
            {
                HeartConditionMapper(patientHealth.data.HeartRate);

                foreach (var text in ShockCounterText)
                {
                    text.text = maxShockCount.ToString();
                }

                minimumHeartRate = patientHealth.data.HeartRate;
                maximumHeartRate = 80f;

                maxShockCount -= 1;
                // Only the last shock clears canProvideShock, so another shock needs a new run of
                // the analyzer.
                canProvideShock = false;

                if (maxShockCount == 0)
                {
                    patientIsStable = true;
                }
            }
            else
            {
                maxShockCount -= 1;
                if(maxShockCount == 0)
                {
                    patientIsStable = true;
                }
            }

            foreach(var text in ShockCounterText)
            {
                text.text = maxShockCount.ToString();
            }
        }
    }

    private void HeartRateSensor()
    {
        _currentHeartRate += Random.Range(-3f, 5f);
        // Random.Range(-3, 5) drifts upward on average, so the reading usually settles at the top
        // of the range; a rate of 0 before the first step becomes 250 with the default range.
        _currentHeartRate = Mathf.Clamp(_currentHeartRate, minimumHeartRate, maximumHeartRate);

        foreach (var text in HeartRateReading)
        {
            text.text = Mathf.RoundToInt(_currentHeartRate).ToString();
        }
    }

    private void HeartConditionMapper(float heartRate)
    {
        // Rates from 60 to 100 inclusive count as normal sinus rhythm; anything else, including 0,
        // shows the tachycardia objects.
        if (heartRate >= 60 && heartRate <= 100)
        {
            foreach (var go in NormalSinusRhythm)
            {
                go.SetActive(true);
            }

            foreach (var go in VentricularTachycardia)
            {
                go.SetActive(false);
            }

            foreach(var text in HeartConditionText)
            {
                text.text = "NSR";
            }
        }
        else
        {
            foreach (var go in NormalSinusRhythm)
            {
                go.SetActive(false);
            }

            foreach (var go in VentricularTachycardia)
            {
                go.SetActive(true);
            }

            foreach (var text in HeartConditionText)
            {
                text.text = "VTach/VFib";
            }
        }
    }

    System.Collections.IEnumerator HeartConditionAnalyzer()
    {
        // Restores the high range each time, so a second analysis after the last shock starts the
        // reading back in the tachycardia band.
        HeartRateConstant = updateHeartRateConstant;
        maximumHeartRate = updateMaximumHeartRate;
        minimumHeartRate = updateMinimumHeartRate;

        int storedValue = Random.Range(0, energyOutputRange.Length);

        foreach(var text in AEDMachineStatus)
        {
            text.text = "Analyzing";
        }

        // Only the owner picks the energy. Other clients get it through serialization during the
        // delay.
        if (photonView.IsMine)
        {
            suggestedEnergyJoules = energyOutputRange[storedValue];
        }

        yield return new WaitForSeconds(delay);

        // A client that has not yet received an energy still holds 0 and skips the prompt.
        if (suggestedEnergyJoules != 0)
        {
            foreach (var text in AEDMachineStatus)
            {
                text.text = $"Proceed with a shock of {suggestedEnergyJoules} Joules";
            }
        }

        if (photonView.IsMine)
        {
            ShockCounter();
        }

        canProvideShock = true;
    }

    private void ShockCounter()
    {
        // The integer overload excludes the upper bound, so the count is 1 or 2.
        maxShockCount = Random.Range(1, 3);

        foreach (var text in ShockCounterText)
        {
            text.text = maxShockCount.ToString();
        }

    }

    public void ActivateLeftPaddle(bool isActivated)
    {
        isLeftPaddleActivated = isActivated;
        // Adds a lab report entry on each call, whether the paddle is attached or released.
        LabReport.Instance.AddWithTimeStamp("Student used the AED Defibrillator" + "\n");
    }

    public void ActivateRightPaddle(bool isActivated)
    {
        isRightPaddleActivated = isActivated;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // The three values are read back in the same order below; changing one side requires
            // changing the other.
            stream?.SendNext(_currentHeartRate);
            stream?.SendNext(maxShockCount);
            stream?.SendNext(suggestedEnergyJoules);
        }
        else
        {
            _currentHeartRate = ((float?)stream?.ReceiveNext()).GetValueOrDefault();
            maxShockCount = ((int?)stream?.ReceiveNext()).GetValueOrDefault();
            suggestedEnergyJoules = ((float?)stream?.ReceiveNext()).GetValueOrDefault();

            foreach (var text in HeartRateReading)
            {
                text.text = Mathf.RoundToInt(_currentHeartRate).ToString();
            }

            foreach(var text in ShockCounterText)
            {
                text.text = maxShockCount.ToString();
            }
        }
    }

    [ContextMenu("Provide RPC Shock")]
    public void ProvideShock()
    {
        photonView.SendTelegram(
                telegramName: "RPC_ProvideShock",
                target: RpcTarget.AllBuffered
            );
    }

    public void LazyRegister()
    {
        Telegram.Register("RPC_ProvideShock", photonView, new System.Action(RPC_ProvideShock));
    }
}
