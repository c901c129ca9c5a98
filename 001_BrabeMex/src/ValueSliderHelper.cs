/*
 * Shows a slider value with three decimals, so 0.5 reads 0.500.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValueSliderHelper : MonoBehaviour
{
    [SerializeField] Text text;

    public void SetTextValue(float value)
    {
        text.text = value.ToString("F3");
    }
}
