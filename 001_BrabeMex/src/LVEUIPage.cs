/*
 * Fires OnOpen when the page object becomes active and OnClose when it becomes inactive, which
 * LVEUI's page toggling triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class LVEUIPage : MonoBehaviour
{
    public UnityEvent OnOpen;
    public UnityEvent OnClose;

    private void OnEnable()
    {
        OnOpen?.Invoke();
    }

    private void OnDisable()
    {
        OnClose?.Invoke();
    }
}
