/*
 * Blends between ColorA and ColorB each frame and writes the result into every listed color
 * property the material has, then into its main color.
 */
using UnityEngine;

// Available properties: Test if property exists before use
// "_Emission", "_EmissionColor", "_TintColor", "_MainTex"

public class ColorShift : MonoBehaviour 
{
    // -- Components/GameObjects --
    [SerializeField] private Material Mat;

    [SerializeField] private Color ColorA;
    [SerializeField] private Color ColorB;
    [SerializeField] private float Alpha;
    private Color FinalColor;
    
    // -- Shifting Variables --
    private float value;
    [SerializeField] private float Speed;

    void Start () {
        Mat = GetComponent<MeshRenderer>().material;
    }

    void LateUpdate() {
        // PingPong folds time into 0..1 and back; with Speed 0.5 at 3 seconds, 1.5 folds to 0.5,
        // the midpoint.
        FinalColor = Color.Lerp(ColorA, ColorB, Mathf.PingPong(Time.time * Speed, 1));
        if (Mat.HasProperty("_Emission")) {
            Mat.SetColor("_Emission", FinalColor);
        }

        if (Mat.HasProperty("_EmissionColor")) {
            Mat.SetColor("_EmissionColor", FinalColor);
        }

        if (Mat.HasProperty("_TintColor")) {
            // Alpha stays in FinalColor, so Mat.color gets it only when _TintColor or _MainTex
            // exists.
            FinalColor.a = Alpha;
            Mat.SetColor("_TintColor", FinalColor);
        }
        
        if (Mat.HasProperty("_MainTex")) {
            FinalColor.a = Alpha;
            Mat.SetColor("_MainTex", FinalColor);
        }
        
        Mat.color = FinalColor;
    }
}
