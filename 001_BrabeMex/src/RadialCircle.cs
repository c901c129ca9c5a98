/*
 * Displays a fraction as an image fill and as one-decimal percentage text, so 0.456 shows 45.6.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RadialCircle : MonoBehaviour
{

    public TextMeshProUGUI percentageTMP;

    public Image circleFillImage;

    public void SetValue(float val)
    {
        circleFillImage.fillAmount = val;
        percentageTMP.text = (val * 100).ToString("F1");
    }
}
