/*
 * Opens one of two on-screen keyboards for a given input field, choosing by which hand holds the
 * clipboard, and hides the other.
 */
using Autohand;
using UnityEngine;
using UnityEngine.UI;
using VRKeyboard.Utils;

public class ClipboardKeyboard : MonoBehaviour
{
    public GameObject keyboard1;
    public GameObject keyboard2;

    private Grabbable grabHand;
    // Start is called before the first frame update
    void Start()
    {
        keyboard1.SetActive(false);
        keyboard2.SetActive(false);
        grabHand = GetComponent<Grabbable>();
    }
    
    public void ClipboardGrab(InputField inputField)
    {
        if(grabHand.IsHeld())
        {
            // Only the first holding hand decides: a right hand gets keyboard1, a left hand
            // keyboard2.
            if (grabHand.GetHeldBy()[0].left == false)
            {
                // The other keyboard is hidden first so only one is active after this call.
                keyboard2.SetActive(false);
                keyboard1.SetActive(true);
                
                keyboard1.GetComponent<KeyboardManager>().StartTyping(inputField);
            }
            else
            {
                keyboard1.SetActive(false);
                keyboard2.SetActive(true);
                
                keyboard2.GetComponent<KeyboardManager>().StartTyping(inputField);
            }
        }
        else
        {
            // When nothing holds the clipboard, keyboard1 is the default.
            keyboard2.SetActive(false);
            keyboard1.SetActive(true);
            keyboard1.GetComponent<KeyboardManager>().StartTyping(inputField);
        }
    }
}
