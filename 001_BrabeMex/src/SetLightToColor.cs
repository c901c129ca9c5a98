/*
 * Each frame, copies a SimpleColorPicker's current color to a Light when the two differ. It can
 * also drive the light's intensity from the object's scale.
 */
using UnityEngine;

public class SetLightToColor : MonoBehaviour
{
    [SerializeField] private Light Light;
    public Color LightColor;
    public SimpleColorPicker ColorPicker;
    public bool ScaleToIntensity = true;
    [Range(0f, 10f)] public float BrightnessMin = 0.25f;
    [Range(0f, 10f)] public float BrightnessMax = 5f;

    void Update()
    {
        if(LightColor != ColorPicker.CurrentColor)
        {
            LightColor = ColorPicker.CurrentColor;
            Light.color = LightColor;
        }

        if(ScaleToIntensity)
        {
            // Example: a local scale of (1,1,1) has magnitude about 1.73, which lies between 0.25
            // and 5 and so is kept as the intensity.
            Light.intensity = transform.localScale.magnitude;
            Light.intensity = Mathf.Clamp(Light.intensity, BrightnessMin, BrightnessMax);
        }
    }
}
