using UnityEngine;

[CreateAssetMenu(fileName = "HealthData", menuName = "ScriptableObjects/HealthData")]
public class HealthData : ScriptableObject
{
    public string Name;
    public string LastName;
    public int Age;
    public string DateOfBirth;
    public string Sex;

    #region Body Data

    //American Averages, for personalization and patient generation

    public int Weight;
    public float Height;
    public int BodyDensity;
    public int BodyFatFraction;

    #endregion
    #region Health Data

    //Generated here and used to update the patient monitor

    //Pressure
    public int SystolicArterialPressure;
    public int DiastolicArterialPressure;
    /// <summary>
    /// The text is kept apart from the two numbers, so editing the numbers does not change what
    /// gets logged as the reading.
    /// </summary>
    public string BloodPressure; //Systolic/Diastolic
    public int OxygenSaturation;

    //These do not match monitor standard

    //Pulse oximeter
    public float PulseRate;
    public int SpO2Levels;

    //Thermometer
    public string BodyTemperatureF;
    public string BodyTemperatureC;

    //EKG
    public int HeartRate;
    public AnimationCurve HeartbeatCurve;
    public int RespirationRate;
    public int ECG;
    public int BloodFlow;

    public int GlucoseLevels;
    public int FluidRetention;
    public int BloodSugarLevels;

    public string SkeletalStructure;

    #endregion
    #region Medical Tests

    //Tests
    public float FVC1;//Forced vital capacity, the amount of air that can escape during the test (in liters)
    public float FVC2;//Percentage of vital capacity to predicted value, based on gender and height
    public float FVC3;//forced expiratory volume of air in 1 second (FEV1)
    public float FVC4;//FEV1 compared to similar (gender, height) predicted value

    public bool Coughing;

    //Visual
    //The physical, mental, and overall condition of a patient. 
    public float BMI;

    public bool HealthyEar;
    public bool RupturedEardrum;
    public bool EarInfection;
    public bool SwimmersEar;

    #endregion
    #region Patient History
    [TextArea]
    public string PatientHistory;

    #endregion
}
