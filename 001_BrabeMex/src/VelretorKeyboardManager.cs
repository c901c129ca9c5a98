/*
 * Drives an on-screen VR keyboard. It finds keys tagged PrimaryKey and SecondaryKey and swaps
 * which set is visible. On enable, it copies the selected InputField's text and placeholder label
 * into its own display and registers as a blocker on the dispatcher's UI-select capability,
 * unregistering on disable. Haptic requests go to the left or right controller according to the
 * selector name.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class VelretorKeyboardManager : MonoBehaviour
{
    private GameObject[] Primaries, Secondaries;

    [HideInInspector]
    public bool PrimaryOn = true;

    public VREventDispatcher Dispatcher;

    public TextMeshProUGUI FieldTitle, DisplayText;

    public UnityEvent EnterKeyEvents;

    private void Awake()
    {
        // FindGameObjectsWithTag only finds active objects, so both key sets must be active at
        // Awake. Start hides the secondary set afterwards.
        Primaries = GameObject.FindGameObjectsWithTag("PrimaryKey");
        Secondaries = GameObject.FindGameObjectsWithTag("SecondaryKey");
    }

    void Start()
    {
        foreach (GameObject secondary in Secondaries)
        {
            secondary.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // With no event system, or no selected InputField, the title and display text are left
        // untouched.
        GameObject currPlace = EventSystem.current?.currentSelectedGameObject;
        if (currPlace?.GetComponent<InputField>() != null)
        {
            InputField currPlaceInput = currPlace.GetComponent<InputField>();

            DisplayText.text = currPlaceInput.text;

            // The title is the placeholder's Text plus a colon, so a placeholder of "Email" gives
            // "Email:".
            FieldTitle.text = currPlaceInput.placeholder.GetComponent<Text>().text + ":";
        }

        Dispatcher.capabilities.UISelect.RegisterBlocker(gameObject);
    }

    private void OnDisable()
    {
        Dispatcher.capabilities.UISelect.UnregisterBlocker(gameObject);
    }

    /// <summary>
    /// True shows the primary keys and hides the secondary ones, and false does the reverse.
    /// PrimaryOn flips on every call regardless of the argument.
    /// </summary>
    public void ToggleKeyValues(bool Primary)
    {
        PrimaryOn = !PrimaryOn;
        if (Primary)
        {
            foreach (GameObject primaries in Primaries)
            {
                primaries.SetActive(true);
            }
            foreach (GameObject secondary in Secondaries)
            {
                secondary.SetActive(false);
            }
        }
        else if (!Primary)
        {
            foreach (GameObject primaries in Primaries)
            {
                primaries.SetActive(false);
            }
            foreach (GameObject secondary in Secondaries)
            {
                secondary.SetActive(true);
            }
        }

    }

    public void SubmitCredentials()
    {

    }

    /// <summary>
    /// Any other selector name sends no pulse.
    /// </summary>
    public void SendHapticFeedback(string SelectorName, float hapticAmplitude, float hapticLength)
    {
        if (SelectorName == "KeyboardSelector_Left")
        {
            Dispatcher.controllerLeft.Device.SendImpulse(hapticAmplitude,hapticLength);
        }
        else if (SelectorName == "KeyboardSelector_Right")
        {
            Dispatcher.controllerRight.Device.SendImpulse(hapticAmplitude, hapticLength);
        }
    }
}
