using TMPro;
using UnityEngine;

public class LiftLeverUI : MonoBehaviour
{
    public enum ValueType { Degree, Inches, Feet, FeetAndInches }

    // TMProUGUI has an easter-egg. <sup></sup> work well when placed aftere a value.
    
    public float minAngle, maxAngle;
    public bool invert;

    private float value;

    public TextMeshProUGUI Text;

    /// <summary>
    /// For Feet and FeetAndInches these are in inches, because the result is divided by 12.
    /// </summary>
    public float minValue = 0, maxValue = 100;

    public ValueType valueType = ValueType.Inches;

    private string GetSufix(ValueType type)
    {
        switch (type)
        {
            case ValueType.Degree:
                // Degree, Inches and Feet each have a suffix. FeetAndInches builds its text from
                // the Feet and Inches suffixes.
                return "<sup>0<sup>";
            case ValueType.Inches:
                return "<mspace=8>''</mspace>";
            case ValueType.Feet:
                return "<mspace=8>'</mspace>";
            default: return null;
        }
    }

    /// <summary>
    ///  Value: is the location of the lift lever relative to its range of motion
    /// </summary>
    public float Value
    {
        get
        {
            return value;
        }
        set
        {
            // Angle calculation :: based on the value.

            float angle = invert ? Mathf.Lerp(maxAngle, minAngle, value) : Mathf.Lerp(minAngle, maxAngle, value);
            transform.localEulerAngles = new Vector3(0, 0, angle);
            this.value = value;


            Text.text = GetValueAsString(valueType);
        }
    }

    private string GetValueAsString(ValueType type)
    {
        switch (type)
        {
            case ValueType.Degree:
            case ValueType.Inches:
                // The cast truncates: a range of 0–100 at 0.505 gives 50.5, shown as "50".
                return ((int)Mathf.Lerp(minValue, maxValue, value)).ToString() + GetSufix(type);
            case ValueType.Feet:
                // For example, 50 inches divided by 12 gives 4.17, shown as "4".
                return ((int)(Mathf.Lerp(minValue, maxValue, value) / 12.0f)).ToString() + GetSufix(type);

            case ValueType.FeetAndInches:
            default:
                float totalInches = Mathf.Lerp(minValue, maxValue, value);
                int feet = (int)(totalInches / 12.0f);
                // 50 inches gives 4 feet 2 inches. Below one foot the sign stays on the inches: -6
                // shows as 0 feet, -6 inches. Past a foot only feet keep the sign: -14 shows as -1
                // foot, 2 inches.
                int inches = feet == 0 ? (int) (totalInches % 12) : (int) Mathf.Abs(totalInches % 12);

                return feet.ToString() + GetSufix(ValueType.Feet) + inches + GetSufix(ValueType.Inches);
        }

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
