/*
 * Watches the EventSystem selection every frame and raises one set of events when an InputField
 * becomes selected and another when the selection becomes null. InputEnabled records which side of
 * that change it is on, so each event fires once per change. Selecting a field named Email_Field
 * or Password_Field also raises that field's own events. LateUpdate hides the player's VR cursor
 * while input is enabled and shows it otherwise, and keeps the touch-screen keyboard opened in
 * Start inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class InputEvents : MonoBehaviour
{
    public UnityEvent EventsOnInputEnabled, EventsOnInputDisabled;

    [Header("2D Keyboard Refs")]
    public UnityEvent EmailFieldEnabledEvents, PasswordFieldEnabledEvents;

    [SerializeField] private GameObject player;



    /// <summary>
    /// Moving straight from one input field to another raises no new enable events, because this
    /// flag is already set. Selecting an object that is not an input field leaves the flag true;
    /// only a null selection clears it.
    /// </summary>
    bool InputEnabled;


    TouchScreenKeyboard m_keyboard;
    // Start is called before the first frame update
    void Start()
    {
        m_keyboard = TouchScreenKeyboard.Open("");
    }

    // Update is called once per frame
    void Update()
    {
        // Input field selected
        if (EventSystem.current.currentSelectedGameObject != null &&
            EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null
            && InputEnabled == false)
        {
            EventsOnInputEnabled.Invoke();
            InputEnabled = true;
            Debug.Log("Input Field Selected: " + EventSystem.current.currentSelectedGameObject.name);
            // Any other field name matches no case, so only these two fields raise field-specific
            // events.
            switch (EventSystem.current.currentSelectedGameObject.name)
            {
                case "Email_Field":
                    SetField(true);
                    break;
                case "Password_Field":
                    SetField(false);
                    break;
            }
        }
        // Deselected
        else if (EventSystem.current.currentSelectedGameObject == null
                && InputEnabled == true)
        {
            EventsOnInputDisabled.Invoke();
            InputEnabled = false;
        }
    }

    private void LateUpdate()
    {
        // This is set on every LateUpdate, so the keyboard opened in Start is kept inactive for as
        // long as this component runs.
        m_keyboard.active = false;
        if (InputEnabled)
        {

            player.GetComponent<VREventDispatcher>().uiSettings.cursorTransform.gameObject.SetActive(false);
        }
        else
        {
            player.GetComponent<VREventDispatcher>().uiSettings.cursorTransform.gameObject.SetActive(true);
        }
    }

    void SetField(bool isEmail)
    {
        if (isEmail)
        {
            EmailFieldEnabledEvents.Invoke();
        }
        else
        {
            PasswordFieldEnabledEvents.Invoke();
        }
    }
}
