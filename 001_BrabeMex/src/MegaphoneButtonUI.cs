/*
 * Groups references to a button, its two text labels and a circle image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MegaphoneButtonUI : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI keyTipText;
    public TextMeshProUGUI buttonText;

    public Image circleImage;

}
