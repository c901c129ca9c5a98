/*
 * Shows a timer UI when its SprayableSurface receives the chosen liquid, and hides it again when
 * the timer reports completion.
 */
using UnityEngine;

public class InvokeTimeUIOnSpray : MonoBehaviour
{
    SprayableSurface sprayableSurface;
    [SerializeField] SpritzerLiquidType desiredLiquidType;
    [SerializeField] FastTimeUI timeUI;
    [SerializeField] GameObject timeUIParent;

    void Start()
    {
        sprayableSurface = GetComponent<SprayableSurface>();
        sprayableSurface.OnSpray += OnRecieveSpray;
    }

    void OnRecieveSpray(SpritzerLiquidType liquidType)
    {
        if(liquidType == desiredLiquidType)
        {
            timeUIParent.gameObject.SetActive(true);
            // Subscribing per spray and unsubscribing in OnTimeComplete keeps a single handler
            // attached across repeated sprays.
            timeUI.OnFastTimerComplete += OnTimeComplete;
            timeUI.StartTimer();
        }
    }

    void OnTimeComplete()
    {
        timeUI.OnFastTimerComplete -= OnTimeComplete;
        timeUIParent.gameObject.SetActive(false);
    }
}
