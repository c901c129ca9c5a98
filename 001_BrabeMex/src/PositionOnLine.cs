using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A value from 0 to 1 along the line from startPoint to endPoint: setting it moves objectToMove to
/// that point of the line, and reading it gives where objectToMove stands on the line (so an object
/// moved by hand, like a plunger, reads back its own place). Reaching the end raises onEnd once each
/// time the value comes up to 1.
/// </summary>
public class PositionOnLine : MonoBehaviour
{
    public Transform objectToMove;
    [SerializeField] private Transform startPoint;
    [SerializeField] private Transform endPoint;
    [SerializeField] [Range(0, 1)] private float value;
    public UnityEvent onEnd = new UnityEvent();

    public float GetValue
    {
        get
        {
            if (objectToMove == null || startPoint == null || endPoint == null) return value;
            Vector3 line = endPoint.position - startPoint.position;
            if (line.sqrMagnitude == 0f) return value;
            return Mathf.Clamp01(Vector3.Dot(objectToMove.position - startPoint.position, line) / line.sqrMagnitude);
        }
    }

    public void ChangeValue(float newValue)
    {
        bool wasAtEnd = value >= 1f;
        value = Mathf.Clamp01(newValue);
        if (objectToMove != null && startPoint != null && endPoint != null)
            objectToMove.position = Vector3.Lerp(startPoint.position, endPoint.position, value);
        if (value >= 1f && !wasAtEnd) onEnd?.Invoke();
    }

    public void AddToValue(float amount)
    {
        ChangeValue(GetValue + amount);
    }
}
