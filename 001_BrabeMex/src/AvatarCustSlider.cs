/*
 * Forwards slider changes to the shared customize controller as a DNA value, using the dnaOption
 * enum name as the DNA key.
 */
using UMA;
using UnityEngine;
using UnityEngine.UI;

public class AvatarCustSlider : MonoBehaviour
{
    public AvatarConstants.DNAOptions dnaOption;
    private Slider slider;

    public AvatarCustomizeController customizeController { get => VXRLMenu.Other.ExternalReferences.avatarCustomizeController; }

    // Start is called before the first frame update
    void Start()
    {
        slider = GetComponent<Slider>();
    }

    public void OnSliderChange(float newValue)
    {
        customizeController.SetDNA(dnaOption.ToString(), newValue, false);
    }
}
