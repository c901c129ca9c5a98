/*
 * Forwards the scale's balanced and takeover C# events to inspector UnityEvents while this
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class SubscribeToAlgebraScaleEvents : MonoBehaviour
{
    [SerializeField]
    private AlgebraScale scale;

    public UnityEvent onBalanced;
    public UnityEvent onLeftTakeover;
    public UnityEvent onRightTakeover;

    private System.Action balancedHandler;
    private System.Action leftTakeoverHandler;
    private System.Action rightTakeoverHandler;

    private void OnEnable()
    {
        // The lambdas are kept in fields so OnDisable can remove the same delegate instances. A
        // newly written lambda would not match, and the old handler would stay attached.
        balancedHandler = () => onBalanced?.Invoke();
        leftTakeoverHandler = () => onLeftTakeover?.Invoke();
        rightTakeoverHandler = () => onRightTakeover?.Invoke();

        scale.onBalanced += balancedHandler;
        scale.onLeftTakeover += leftTakeoverHandler;
        scale.onRightTakeover += rightTakeoverHandler;
    }

    private void OnDisable()
    {
        scale.onBalanced -= balancedHandler;
        scale.onLeftTakeover -= leftTakeoverHandler;
        scale.onRightTakeover -= rightTakeoverHandler;
    }
}
