/*
 * Shows the saw base's yaw relative to its starting yaw in whole degrees, and raises onAngleChange
 * when that number changes.
 */
using UnityEngine;

public class MiterSaw : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshPro tmp;
    
    [SerializeField] private Transform baseTransform;

    private float initialAngle;
    private int angle;
    public UnityEngine.Events.UnityEvent onAngleChange;

    private void Awake()
    {
        initialAngle = baseTransform.rotation.eulerAngles.y;
    }

    private void Update()
    {
        // hasChanged is set by any transform change, so it is cleared after each check, and the
        // integer comparison filters out moves that don't change the angle.
        if (baseTransform.hasChanged)
        {
            OnAngleChange();
            baseTransform.hasChanged = false;
        }
    }

    private void OnAngleChange()
    {
        // eulerAngles.y runs from 0 to 360 and the cast truncates: a start of 10 and a current
        // 55.7 give 45; turned 20 the other way, y is 350, giving 340.
        int currentAngle = (int)(baseTransform.rotation.eulerAngles.y - initialAngle);
        if (angle == currentAngle) return;
        angle = currentAngle;
        tmp.text = $"{angle}°";
        onAngleChange?.Invoke();
    }
}
