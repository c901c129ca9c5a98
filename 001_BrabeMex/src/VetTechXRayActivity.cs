/*
 * Checks the values set on the X-ray kVp and time dials. A match with the stored correct value
 * colours that dial green and fires its correct event. Any other value colours it red and fires
 * the incorrect event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VetTechXRayActivity : MonoBehaviour
{
    [SerializeField]
    private Image kvpDialCircle;
    [SerializeField]
    private Image timeDialCircle;

    public float correctKVP;
    public float correctTime;

    public UnityEvent onTimeCorrect;
    public UnityEvent onTimeIncorrect;
    public UnityEvent onKVPCorrect;
    public UnityEvent onKVPIncorrect;

    public void CheckForCorrectKVPValue(float val)
    {
        // Uses exact float equality: 70 matches 70, but 70.0001 counts as wrong.
        bool correct = correctKVP == val;
        
        UnityEvent e = correct ? onKVPCorrect : onKVPIncorrect;
        kvpDialCircle.color = correct ? Color.green : Color.red;
        e?.Invoke();
    }

    public void CheckForCorrectTimeValue(float val)
    {
        bool correct = correctTime == val;
        
        UnityEvent e = correct ? onTimeCorrect : onTimeIncorrect;
        timeDialCircle.color = correct ? Color.green : Color.red;
        e?.Invoke();
    }
}
