/*
 * Shows a slider's value times multiplier as whole digits by cutting the text at the first '.',
 * not rounding.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class SliderNumber : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI text;

    [SerializeField] private float multiplier = 100;

    private void Update()
    {
        if (slider is null)
            return;

        if (text is null)
            return;

        // For example, a value of 0.456 with multiplier 100 gives 45.6, which becomes "45".
        text.text = (slider.value * multiplier).ToString().Split('.').First();
    }
}
