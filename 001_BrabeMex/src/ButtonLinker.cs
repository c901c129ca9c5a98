using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Invokes a button from another script, for when you can't reference an actual function.
/// </summary>
public class ButtonLinker : MonoBehaviour
{

    public void InvokeButton(Button button)
    {
        button.onClick.Invoke();
    }
    
    public void InvokeToggle(Toggle toggle)
    {
        // Flipping isOn raises onValueChanged, just as a click would.
        toggle.isOn = !toggle.isOn;
    }
}
