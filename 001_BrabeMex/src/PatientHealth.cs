/*
 * Holds a patient's HealthData and can restore it, field by field, from a second HealthData
 * holding the default values. When resetValuesOnStart is set, Start performs this reset.
 */
using UnityEngine;

public class PatientHealth : MonoBehaviour
{
    public bool resetValuesOnStart = true;
    public HealthData data;
    public HealthData defaultData;
    // Start is called before the first frame update
    void Start()
    {
        //sets scriptable object back to default
        if (resetValuesOnStart)
        {
            ResetPatientData();
        }
    }

    /// <summary>
    /// Copies each field into the existing data object and leaves the data reference itself
    /// unchanged. PulseOximeter and VitalSignMachine, which read patientHealth.data, see whatever
    /// values it holds when they read. VitalSignMachine reads in Awake, which runs before this
    /// Start, so it gets the values from before the reset. Any field added to HealthData must also
    /// be added here, or it will keep its previous value across resets.
    /// </summary>
    public void ResetPatientData()
    {
        data.Name = defaultData.Name;
        data.LastName = defaultData.LastName;
        data.Age = defaultData.Age;
        data.DateOfBirth = defaultData.DateOfBirth;
        data.Sex = defaultData.Sex;
        data.Weight = defaultData.Weight;
        data.Height = defaultData.Height;
        data.BodyDensity = defaultData.BodyDensity;
        data.BodyFatFraction = defaultData.BodyFatFraction;
        data.SystolicArterialPressure = defaultData.SystolicArterialPressure;
        data.DiastolicArterialPressure = defaultData.DiastolicArterialPressure;
        data.BloodPressure = defaultData.BloodPressure;
        data.OxygenSaturation = defaultData.OxygenSaturation;
        data.PulseRate = defaultData.PulseRate;
        data.SpO2Levels = defaultData.SpO2Levels;
        data.BodyTemperatureF = defaultData.BodyTemperatureF;
        data.BodyTemperatureC = defaultData.BodyTemperatureC;
        data.HeartRate = defaultData.HeartRate;
        data.HeartbeatCurve = defaultData.HeartbeatCurve;
        data.RespirationRate = defaultData.RespirationRate;
        data.ECG = defaultData.ECG;
        data.BloodFlow = defaultData.BloodFlow;
        data.GlucoseLevels = defaultData.GlucoseLevels;
        data.FluidRetention = defaultData.FluidRetention;
        data.BloodSugarLevels = defaultData.BloodSugarLevels;
        data.SkeletalStructure = defaultData.SkeletalStructure;
        data.FVC1 = defaultData.FVC1;
        data.FVC2 = defaultData.FVC2;
        data.FVC3 = defaultData.FVC3;
        data.FVC4 = defaultData.FVC4;
        data.Coughing = defaultData.Coughing;
        data.BMI = defaultData.BMI;
        data.HealthyEar = defaultData.HealthyEar;
        data.RupturedEardrum = defaultData.RupturedEardrum;
        data.EarInfection = defaultData.EarInfection;
        data.SwimmersEar = defaultData.SwimmersEar;
        data.PatientHistory = defaultData.PatientHistory;
    }
}
