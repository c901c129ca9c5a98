/*
 * Shows a patient's general details and lets the student enter four vitals and four FVC readings,
 * which can be saved to PlayerPrefs and loaded back. Awake copies the PatientHealth data into the
 * header texts once. Save and Load then move the eight input texts to and from PlayerPrefs under
 * configurable keys. Clearing the fields needs ownership of the PhotonView, so a non-owner first
 * requests it in a coroutine. In OnPhotonSerializeView the writer streams the eight texts, and
 * receivers overwrite their fields in the same order.
 */
using System.Collections;
using Photon.Pun;
using TMPro;
using UnityEngine;

// Computer Charting System
public class ComputerChartingSystem : MonoBehaviourPunCallbacks, IPunObservable
{
    public PatientHealth patientHealth;
    public VRKeyboard.Utils.KeyboardManagerVersion2 keyboardManagerVersion2;

    [Header("Patient General Information")]
    public TMP_Text PatientName;
    public TMP_Text PatientAge;
    public TMP_Text PatientSex;
    public TMP_Text PatientBodyWeight;
    public TMP_Text PatientBodyHeight;
    public TMP_Text BodyTemperature;
    public TMP_Text PatientBMI;

    [Header("Patient Health InputField")]
    public SELSABEXInputField HeartRate;
    public SELSABEXInputField BloodPressure;
    public SELSABEXInputField OxygenSaturation;
    public SELSABEXInputField RespirationRate;
    public SELSABEXInputField FVC1;
    public SELSABEXInputField FVC2;
    public SELSABEXInputField FVC3;
    public SELSABEXInputField FVC4;

    [Header("Player Prefs Keys")]
    public string heartRateKey = "HeartRate";
    public string bloodPressureKey = "BloodPressure";
    public string oxygenSaturationKey = "OxygenSaturation";
    public string respirationRateKey = "RespirationRate";
    public string fvc1Key = "FVC1";
    public string fvc2Key = "FVC2";
    public string fvc3Key = "FVC3";
    public string fvc4Key = "FVC4";

    private void Awake()
    {
        // The header texts are filled only when a PatientHealth reference is assigned; otherwise
        // they keep their scene text. Weight gets a " Lbs" suffix, height gets " cm" and BMI gets
        // " kg/m2".
        if (patientHealth != null)
        {
            PatientName.text = patientHealth.data.name;
            PatientAge.text = patientHealth.data.Age.ToString();
            PatientSex.text = patientHealth.data.Sex;
            PatientBodyWeight.text = patientHealth.data.Weight.ToString() + " Lbs";
            PatientBodyHeight.text = patientHealth.data.Height.ToString() + " cm";
            PatientBMI.text = patientHealth.data.BMI.ToString() + " kg/m2";
        }
    }
    
    /// <summary>
    /// Each field is saved on its own. Any text containing '-' anywhere, such as a lone '-'
    /// placeholder, is skipped and leaves the previously stored value for that key untouched. Empty
    /// text has no dash, so it is stored as an empty string.
    /// </summary>
    public void SavePatientData()
    {
        string heartRate = HeartRate.text;
        if (!heartRate.Contains("-"))
        {
            PlayerPrefs.SetString(heartRateKey, heartRate);
        }

        string bloodPressure = BloodPressure.text;
        if (!bloodPressure.Contains("-"))
        {
            PlayerPrefs.SetString(bloodPressureKey, bloodPressure);
        }

        string oxygenSaturation = OxygenSaturation.text;
        if (!oxygenSaturation.Contains("-"))
        {
            PlayerPrefs.SetString(oxygenSaturationKey, oxygenSaturation);
        }

        string respirationRate = RespirationRate.text;
        if (!respirationRate.Contains("-"))
        {
            PlayerPrefs.SetString(respirationRateKey, respirationRate);
        }

        string fvc1 = FVC1.text;
        if (!fvc1.Contains("-"))
        {
            PlayerPrefs.SetString(fvc1Key, fvc1);
        }

        string fvc2 = FVC2.text;
        if (!fvc2.Contains("-"))
        {
            PlayerPrefs.SetString(fvc2Key, fvc2);
        }
        
        string fvc3 = FVC3.text;
        if (!fvc3.Contains("-"))
        {
            PlayerPrefs.SetString(fvc3Key, fvc3);
        }
        
        string fvc4 = FVC4.text;
        if (!fvc4.Contains("-"))
        {
            PlayerPrefs.SetString(fvc4Key, fvc4);
        }

        // Usage is logged on every save, even when every field was skipped. PlayerPrefs.Save then
        // writes the keys to persistent storage.
        LabReport.Instance.AddWithTimeStamp("Student used the Computer Charting System\n");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only keys that already exist are restored, so a field whose key was never saved keeps its
    /// current text. The keys are independent, so the restore order does not matter.
    /// </summary>
    public void LoadPatientData()
    {
        if (PlayerPrefs.HasKey(bloodPressureKey))
        {
            BloodPressure.text = PlayerPrefs.GetString(bloodPressureKey);
        }

        if (PlayerPrefs.HasKey(heartRateKey))
        {
            HeartRate.text = PlayerPrefs.GetString(heartRateKey);
        }

        if (PlayerPrefs.HasKey(oxygenSaturationKey))
        {
            OxygenSaturation.text = PlayerPrefs.GetString(oxygenSaturationKey);
        }

        if (PlayerPrefs.HasKey(respirationRateKey))
        {
            RespirationRate.text = PlayerPrefs.GetString(respirationRateKey);
        }

        if (PlayerPrefs.HasKey(fvc1Key))
        {
            FVC1.text = PlayerPrefs.GetString(fvc1Key);
        }

        if (PlayerPrefs.HasKey(fvc2Key))
        {
            FVC2.text = PlayerPrefs.GetString(fvc2Key);
        }

        if (PlayerPrefs.HasKey(fvc3Key))
        {
            FVC3.text = PlayerPrefs.GetString(fvc3Key);
        }

        if (PlayerPrefs.HasKey(fvc4Key))
        {
            FVC4.text = PlayerPrefs.GetString(fvc4Key);
        }
    }

    public void ClearPatientSavedInformation()
    {
        // Only the owner clears the fields directly. A non-owner hands the work to CreateOwnership
        // and returns at once, so its fields are blanked later, after ownership arrives.
        if (!photonView.IsMine)
        {
            StartCoroutine(CreateOwnership());
            return;
        }

        // Heart Rate
        HeartRate.text = "";

        // Blood Pressure
        BloodPressure.text = "";

        // Oxygen Saturation
        OxygenSaturation.text = "";

        // Respiration Rate
        RespirationRate.text = "";

        // FVC1 //Forced Vital Capacity
        FVC1.text = "";

        // FVC2
        FVC2.text = "";

        // FVC3
        FVC3.text = "";

        // FVC4
        FVC4.text = "";
    }

    private IEnumerator CreateOwnership()
    {
        // Requests ownership again every 0.05 s until photonView.IsMine is true, then blanks the
        // same eight fields as ClearPatientSavedInformation. If ownership is never granted, the
        // coroutine keeps polling.
        while(!photonView.IsMine)
        {
            photonView.RequestOwnership();
            yield return new WaitForSeconds(.05f);
        }

        // Heart Rate
        HeartRate.text = "";

        // Blood Pressure
        BloodPressure.text = "";

        // Oxygen Saturation
        OxygenSaturation.text = "";

        // Respiration Rate
        RespirationRate.text = "";

        // FVC1 //Forced Vital Capacity
        FVC1.text = "";

        // FVC2
        FVC2.text = "";

        // FVC3
        FVC3.text = "";

        // FVC4
        FVC4.text = "";
    }

    /// <summary>
    /// The write and read branches must list the eight fields in the same order, because stream
    /// values are read back by position. A new field has to be added at the same position in both
    /// branches.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            //We own this player: send the others our data
            stream?.SendNext(HeartRate.text);
            stream?.SendNext(BloodPressure.text);
            stream?.SendNext(OxygenSaturation.text);
            stream?.SendNext(RespirationRate.text);
            stream?.SendNext(FVC1.text);
            stream?.SendNext(FVC2.text);
            stream?.SendNext(FVC3.text);
            stream?.SendNext(FVC4.text);
        }
        else
        {
            //Network player, receive data
            HeartRate.text = (string)stream?.ReceiveNext();
            BloodPressure.text = (string)stream?.ReceiveNext();
            OxygenSaturation.text = (string)stream?.ReceiveNext();
            RespirationRate.text = (string)stream?.ReceiveNext();
            FVC1.text = (string)stream?.ReceiveNext();
            FVC2.text = (string)stream?.ReceiveNext();
            FVC3.text = (string)stream?.ReceiveNext();
            FVC4.text = (string)stream?.ReceiveNext();
        }
    }
}
