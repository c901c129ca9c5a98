/*
 * Toggles broadcasting for its tablet: the first press marks the button pressed and has the
 * jumbotron switch to this tablet. The next press resets the button and cancels the jumbotron's
 * source.
 */
using UnityEngine;
using UnityEngine.UI;

public class BroadcastButton : MonoBehaviour
{
    public BroadcastUI jumbotron;
    public SLMasterUI tablet;

    public Button button;
    public Text text;

    public bool pressed;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Broadcast()
    {
        if (pressed == false)
        {
            Press();
            jumbotron.SwitchSource(tablet);
        }
        else
        {
            Unpress();
            jumbotron.CancelSource();
        }
    }

    private void Press()
    {
        pressed = true;
        button.image.color = button.colors.pressedColor;
        text.text = "Broadcasting";
    }

    /// <summary>
    /// Public so the jumbotron can reset this button when another tablet takes over the broadcast.
    /// </summary>
    public void Unpress()
    {
        pressed = false;
        button.image.color = button.colors.normalColor;
        text.text = "Broadcast";
    }
}
