/*
 * Writes the patient's oxygen saturation to a text label when CheckO2 is called.
 */
using TMPro;
using UnityEngine;

public class CheckOxygenSaturation : MonoBehaviour
{
    public PatientCondition patientCondition;
    public TextMeshProUGUI text;
    
    public void CheckO2()
    {
        text.text = patientCondition.data.OxygenSaturation.ToString();
    }
}
