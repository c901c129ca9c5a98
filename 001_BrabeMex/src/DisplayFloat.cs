/*
 * Writes a float to a TextMeshPro label in one of several unit formats. The Value setter skips
 * unchanged values, otherwise it rebuilds the string and writes it through the Text setter. That
 * setter finds the TextMeshProUGUI on this object if none is assigned. Awake writes the serialized
 * starting value so the label is correct before any set.
 */
using TMPro;
using UnityEngine;

public class DisplayFloat : MonoBehaviour
{
    public TextMeshProUGUI _text;

    public enum ValueType
    {
        Float = 0,
        Degree = 1,
        Inches = 2,
        Feet = 3,
        FeetAndInches = 4,
        Percentage = 5,
    }
    public ValueType valueType;

    [SerializeField] private float value;

    [Range(0, 5)]
    public int decimalDigits = 2;

    private string Text
    {
        set
        {
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
            }
            _text.text = value;
        }
    }
    public float Value
    {
        get
        {
            return this.value;
        }
        set
        {
            // Because of this early return, changing only valueType or decimalDigits does not
            // refresh the label until Value itself changes.
            if(this.value == value)
            {
                return;
            }    
            this.value = value;
            Text = GetValueAsString(valueType, value, decimalDigits);
        }
    }
    /// <summary>
    /// Types without a suffix, such as Float, return null, which interpolates as nothing.
    /// </summary>
    string GetSufix(ValueType type)
    {
        switch (type)
        {
            case ValueType.Degree:
                return "<sup>0<sup>";
            case ValueType.Inches:
                return "<mspace=2>''</mspace>";
            case ValueType.Feet:
                return "<mspace=2>'</mspace>";
            case ValueType.Percentage:
                return "%";
        }
        return null;
    }
    string GetValueAsString(ValueType type, float value, int digits = 0)
    {
        switch (type)
        {
            case ValueType.Degree:
            case ValueType.Inches:
                // Degree and Inches truncate toward zero and ignore digits, so 12.9 shows as 12.
                int strWholeValue = (int)value;
                return $"{strWholeValue}{GetSufix(type)}";
            case ValueType.Percentage:
                // The value is treated as a fraction, so 0.456 with 2 digits shows 45.6%.
                return $"{System.Math.Round(value * 100, digits)}{GetSufix(type)}";
            case ValueType.Feet:
                // The value is in inches, so 30 shows as 2 feet, truncated.
                int feetValue = (int)(value / 12);
                return $"{feetValue}{GetSufix(type)}";
            case ValueType.FeetAndInches:
                var wInches = value;
                var wFeet = (int)(wInches / 12);
                // For 30 inches this gives 2 feet and a remainder of 6, shown as 2'6''. When wFeet
                // is below 1 the remainder keeps its sign; otherwise its absolute value is used.
                var wholeInches = wFeet < 1 ? (int)(wInches % 12) : (int)Mathf.Abs(wInches % 12);
                return $"{wFeet}{GetSufix(ValueType.Feet)}{wholeInches}{GetSufix(ValueType.Inches)}";
            default:
                // Only Float reaches this default, and it rounds to decimalDigits.
                return System.Math.Round(value, digits).ToString();
        }
    }
    private void Awake()
    {
        Text = GetValueAsString(valueType, value, decimalDigits);
    }
}
