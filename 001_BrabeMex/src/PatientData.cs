/*
 * Asset type holding one patient's profile and readings, created from the
 * ScriptableObjects/PatientData menu. PatientCondition copies it field by field.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PatientData", menuName = "ScriptableObjects/PatientData", order = 3)]
public class PatientData : ScriptableObject
{
    public string Name;
    public int Age;
    public string Sex;

    public int Weight;     //lbs
    public float Height;     //inches
    public int BodyDensity;
    public int BodyFatFraction;

    public int SystolicArterialPressure;
    public int DiastolicArterialPressure;
    /// <summary>
    /// BloodPressure is kept as a string apart from the two numeric pressures; PatientCondition
    /// logs both forms.
    /// </summary>
    public string BloodPressure;
    public int OxygenSaturation;
    public float PulseRate;
    public int SpO2Levels;

    /// <summary>
    /// Temperature is a string, so any text stored here is logged as written.
    /// </summary>
    public string BodyTemperature;
    public int HeartRate;
    public int RespirationRate;
    public int ECG;
    public int BloodFlow;
    public int GlucoseLevels;
    public int FluidRetention;

    public int BloodSugarLevels;
    public string SkeletalStructure;

    //the following indicate readings from the spirometer
    public float FVC1;
    public float FVC2;
    public float FVC3;   
    public float FVC4;
}
