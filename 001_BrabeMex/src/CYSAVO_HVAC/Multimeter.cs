/*
 * Shows a voltage string on a TextMeshPro label, so "12" displays as "12 volts".
 */
using UnityEngine;
using TMPro;

namespace CYSAVO_HVAC
{
    public class Multimeter : MonoBehaviour
    {
        [SerializeField] private TextMeshPro voltageText;

        public void SetVoltage(string _voltageText)
        {
            voltageText.text = _voltageText + " volts";
        }
    }
}
