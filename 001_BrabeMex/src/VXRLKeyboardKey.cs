/*
 * Handles one on-screen keyboard key. On press it sends its output text, changing the case to
 * match caps unless the output starts with "//", then raises its down event and requests sound and
 * haptics. On release it raises its up event, and on hover it requests hover haptics. The haptic
 * callbacks receive the XR interactor's name, or an empty string when the event did not come from
 * an XR input interactor. The keyboard wires a key up through SetOutput, SetEvents,
 * ConnectAudioSource and the public delegates.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class VXRLKeyboardKey : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
    public Action<string> SoundAndHaptics;
    public Action<string> HoverHaptics;
    
    public TextMeshProUGUI text;
    public Image icon;
    public Button button;
    public RectTransform rectTransform;
    public VXRLGenericHoverEffect hoverEffect;

    public Action<VXRLKeyboardKey> OnPointerDownEvent;
    public Action<VXRLKeyboardKey> OnPointerUpEvent;

    private string output; //What it types when typed
    
    private bool _caps;
    /// <summary>
    /// Relabels only when the label matches the output ignoring case. For output "a" with label
    /// "a", setting caps true shows "A", while a key whose label differs from its output keeps its
    /// label. SetOutput must have run before this is set with a non-empty label, since output is
    /// read here.
    /// </summary>
    public bool caps
    {
        get => _caps;
        set
        {
            _caps = value;
            // Toggle upper/lower case if text is already typed (toggles case with Caps)
            if (!string.IsNullOrEmpty(text.text) && text.text.ToLower() == output.ToLower())
            {
                text.text = value ? text.text.ToUpper() : text.text.ToLower();
            }
        }
    }

    public void SetOutput(string outputToSet)
    {
        output = outputToSet;
    }

    public void SetEvents(UnityEvent<VXRLKeyboardKey> downEvent, UnityEvent<VXRLKeyboardKey> upEvent)
    {
        // Each call adds another Invoke, so calling it twice makes each event fire twice per
        // press.
        OnPointerDownEvent += downEvent.Invoke;
        OnPointerUpEvent += upEvent.Invoke;
    }

    public Action<string> OnKeyClickSendText;
    public void ConnectAudioSource(VXRLKeyboard_Base keyboard)
    {
        SoundAndHaptics += keyboard.SoundAndHaptics;
        HoverHaptics += keyboard.HoverHaptics;
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        // The "//" prefix sends the output unchanged. Otherwise caps decides the case, for example
        // "q" becomes "Q" with caps on and "Q" becomes "q" with it off.
        if (output.StartsWith("//")) // "//" in front of output tells the event to use its own input interactor type
            OnKeyClickSendText?.Invoke(output); 
        else OnKeyClickSendText?.Invoke(caps ? output.ToUpper() : output.ToLower());
        
        OnPointerDownEvent?.Invoke(this);
        // Passes the interactor's name only when the pointer event came from a tracked device
        // whose interactor is an XRBaseInputInteractor. Mouse and other input pass "".
        SoundAndHaptics?.Invoke((eventData as TrackedDeviceEventData)?.interactor is XRBaseInputInteractor interactor
            ? interactor.name
            : "");
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        OnPointerUpEvent?.Invoke(this);
    }

    /// <summary>
    /// Play haptic on hover
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover uses the same rule to pick the interactor name for haptics.
        HoverHaptics?.Invoke((eventData as TrackedDeviceEventData)?.interactor is XRBaseInputInteractor interactor
            ? interactor.name
            : "");
    }
}
