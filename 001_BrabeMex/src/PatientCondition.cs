/*
 * Holds the current patient's readings and shows or logs them on request. Start copies every field
 * from defaultData into data, so readings begin from the defaults. Later methods move the patient,
 * hide the patient points, and display weight or height on the scale and ruler text. Temperature,
 * pulse, respiration rate and blood pressure go to the debug log.
 */
using System.Collections.Generic;
using BrabeMex.Misc;
using TMPro;
using UnityEngine;

public class PatientCondition : MonoBehaviour
{
    public PatientData data;
    public PatientData defaultData;

    public TextMeshPro weightScale;
    public TextMeshProUGUI heightRuler;

    public List<GameObject> patientPoints;

    /// <summary>
    /// This writes into the data asset itself, so any component reading that same asset sees these
    /// values after this Start.
    /// </summary>
    void Start()
    {
        data.Name = defaultData.Name;
        data.Age = defaultData.Age;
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
        data.BodyTemperature = defaultData.BodyTemperature;
        data.HeartRate = defaultData.HeartRate;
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
    }

    public void DisablePatientPoints()
    {
        foreach (GameObject p in patientPoints)
        {
            p.SetActive(false);
        }

        weightScale.text = "";
    }

    /// <summary>
    /// Placing the patient at the scale transform here is what lets MeasureWeight pass its position
    /// check.
    /// </summary>
    public void MovePatient(Transform patientPosition)
    {
        transform.position = patientPosition.transform.position;
    }
    public void MeasureWeight(Transform weightScalePosition)
    {
        // Unity's Vector3 equality tolerates only tiny differences, so this holds after
        // MovePatient was given the same transform. Otherwise the scale text is left unchanged.
        if(this.transform.position == weightScalePosition.position)
        {
            // For example, Weight 150 shows "150 lbs".
            weightScale.text = data.Weight.ToString() + " lbs";
            Debug.Log("Weight: " + data.Weight);
        }
    }

    public void MeasureHeight()
    {
        // For example, Height 65.5 shows "65.5 in.".
        heightRuler.text = data.Height.ToString() + " in.";
        Debug.Log("Height: " + data.Height);
    }

    public void MeasureTemp()
    {
        Debug.Log("Temperature: " + data.BodyTemperature);
    }

    public void MeasurePulse()
    {
        Debug.Log("Pulse Rate: " + data.PulseRate);
    }

    public void MeasureRespirationRate()
    {
        Debug.Log("Respiration Rate: " + data.RespirationRate);
    }

    public void MeasureBloodPressure()
    {
        // Blood pressure is logged twice: once built from the systolic and diastolic numbers, and
        // once as the stored string.
        Debug.Log("Blood Pressure: " + data.SystolicArterialPressure + "/" + data.DiastolicArterialPressure);
        Debug.Log("Blood Pressure: " + data.BloodPressure);
    }
}
