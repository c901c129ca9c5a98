/*
 * Copies the patient's oxygen saturation into the UI text each time CheckO2 is called.
 */
using UnityEngine;
using TMPro;

    public class OxygenSaturation : MonoBehaviour
    {
        public PatientHealth patientHealth;
        public TextMeshProUGUI text;

        public void CheckO2()
        {
            text.text = patientHealth.data.OxygenSaturation.ToString();
        }
    
    }
