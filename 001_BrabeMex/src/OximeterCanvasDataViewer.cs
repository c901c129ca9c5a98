/*
 * Each frame, copies the pulse oximeter's current SpO2 and heart rate values into two text fields.
 */
using TMPro;
using UnityEngine;

public class OximeterCanvasDataViewer : MonoBehaviour
{

    public PulseOximeter pulseOximeter;
    public TMP_Text SPO2Reading;
    public TMP_Text HeartRateReading;

    void Update()
    {
        SPO2Reading.text = pulseOximeter.GetSPO2Rate().ToString();
        HeartRateReading.text = pulseOximeter.GetHeartRate().ToString();
    }
}
