/*
 * Checks one typed answer on a clipboard form against the patient's data, with one public method
 * per vital sign or FVC field. A correct answer sets correct and locks the button; a wrong one
 * tints the button red and leaves it usable for another try. The vital-sign checks log every
 * attempt to the lab report, while the FVC checks compare numbers within a tolerance and then ask
 * the VerifyClipboard whether the whole form is done.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class ClipboardAnswers : MonoBehaviour
{
    public PatientCondition patientCondition;
    /// <summary>
    /// Both are found on this object and its children in Start, so the check methods must not run
    /// before Start.
    /// </summary>
    private Button _button;
    private InputField _inputField;
    /// <summary>
    /// Read by VerifyClipboard to decide whether the form is complete; never set back to false
    /// here.
    /// </summary>
    public bool correct;


    public VerifyClipboard verifyClipboard;

    // Start is called before the first frame update
    void Start()
    {
        _button = GetComponent<Button>();
        _inputField = GetComponentInChildren<InputField>();
    }

    /// <summary>
    /// The vital-sign checks below all follow this pattern, differing only in the compared field
    /// and the unit in the log.
    /// </summary>
    public void CheckWeight() 
    {
        // Exact string match against the number's default ToString, so extra spaces or a different
        // format such as 150.0 for 150 count as wrong.
        if (_inputField.text == patientCondition.data.Weight.ToString())
        {
            correct = true;
            _button.interactable = false;
            
            // The lab report records the stored value, while the wrong-answer branch records
            // exactly what was typed.
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the weight of the patient as " + patientCondition.data.Weight.ToString() + " lbs\n");
        }

        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the weight of the patient as " + _inputField.text + " lbs\n");
            ColorBlock colorblock = _button.colors;
            // The red normal colour is never reset in this class.
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }

    public void CheckHeight()
    {
        if (_inputField.text == patientCondition.data.Height.ToString())
        {
            correct = true;
            _button.interactable = false;
            
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the height of the patient as " + patientCondition.data.Height.ToString() + " cm\n");
        }

        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the height of the patient as " + _inputField.text + " cm\n");
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }

    public void CheckTemp()
    {
        // Body temperature is already a string, so the typed text must match it character for
        // character.
        if (_inputField.text == patientCondition.data.BodyTemperature)
        {
            correct = true;
            _button.interactable = false;
            
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the body temperature of the patient as " + patientCondition.data.BodyTemperature + " F°\n");
        }

        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the body temperature of the patient as " + _inputField.text + " F°\n");
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }
    /// <summary>
    /// Compared with the patient's per-minute rate, not the per-10-second beat count used in
    /// CheckPulse.
    /// </summary>
    public void CheckPulse()
    {
        if (_inputField.text == patientCondition.data.PulseRate.ToString())
        {
            correct = true;
            _button.interactable = false;
            
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the pulse rate of the patient as " + patientCondition.data.PulseRate.ToString() + " bpm\n");
        }

        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the pulse rate of the patient as " + _inputField.text + " bpm\n");
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }
    public void CheckRespiration()
    {
        if (_inputField.text == patientCondition.data.RespirationRate.ToString())
        {
            correct = true;
            _button.interactable = false;
            
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the respiration rate of the patient as " + patientCondition.data.RespirationRate.ToString() + " breaths per minute\n");
        }

        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the respiration rate of the patient as " + _inputField.text + " breaths per minute\n");
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }
    public void CheckBloodPressure()
    {
        if (_inputField.text == patientCondition.data.BloodPressure)
        {
            correct = true;
            _button.interactable = false;
            
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the blood pressure of the patient as " + patientCondition.data.BloodPressure + "\n");
        }

        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the blood pressure of the patient as " + _inputField.text + "\n");
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }
    /// <summary>
    /// Both this check and CheckOxygenSaturation use the value's ToString, so copying the shown
    /// label text matches.
    /// </summary>
    public void CheckOxygenSaturation()
    {
        if (_inputField.text == patientCondition.data.OxygenSaturation.ToString())
        {
            correct = true;
            _button.interactable = false;
            
            LabReport.Instance.AddWithTimeStamp("Student correctly identified the oxygen saturation of the patient as " + patientCondition.data.OxygenSaturation.ToString() + "%\n");

        }
        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified the oxygen saturation of the patient as " + _inputField.text + "%\n");
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
    }
    public void Fvc1()
    {
        Debug.Log("FVC 1");
        // Empty or non-numeric input is treated as a wrong answer.
        float fvc;
        // Accepts any number within 0.1 of the stored value, e.g. 3.45 or 3.55 for an FVC of 3.5;
        // parsing uses the current culture.
        if (float.TryParse(_inputField.text, out fvc) && System.Math.Abs(fvc - patientCondition.data.FVC1) <= 0.1f)
        {
            correct = true;
            _button.interactable = false;
            // Only the first FVC field reports a first-correct check, so the form can react before
            // the rest are filled.
            verifyClipboard.CheckIfFirstCorrect();
        }
        else
        {
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
        // Runs on both outcomes; completion still needs every listed answer correct.
        verifyClipboard.CheckIfAllCorrect();
    }
    public void Fvc2()
    {
        float fvc;
        // Same tolerance rule as Fvc1, but without the first-correct notice.
        if (float.TryParse(_inputField.text, out fvc) && System.Math.Abs(fvc - patientCondition.data.FVC2) <= 0.1f)
        {
            correct = true;
            _button.interactable = false;
        }
        else
        {
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
        verifyClipboard.CheckIfAllCorrect();
    }
    public void Fvc3()
    {
        float fvc;
        if (float.TryParse(_inputField.text, out fvc) && System.Math.Abs(fvc - patientCondition.data.FVC3) <= 0.1f)
        {
            correct = true;
            _button.interactable = false;

        }
        else
        {
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
        verifyClipboard.CheckIfAllCorrect();
    }
    public void Fvc4()
    {
        float fvc;
        if (float.TryParse(_inputField.text, out fvc) && System.Math.Abs(fvc - patientCondition.data.FVC4) <= 0.1f)
        {
            correct = true;
            _button.interactable = false;

        }
        else
        {
            ColorBlock colorblock = _button.colors;
            colorblock.normalColor = Color.red;
            _button.colors = colorblock;
        }
        verifyClipboard.CheckIfAllCorrect();
    }
}
